/*
 * Treats CommandType as a set of flags: ToEnumerable yields each declared member whose bits are
 * all set in the value, and ToLogString joins their names with ", ".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Device.Commands.Extensions
{
    public static class Extensions
    {
        public static string ToLogString(this CommandType commandTypes)
        {
            return string.Join(", ", commandTypes.ToEnumerable());
        }
        
        public static IEnumerable<CommandType> ToEnumerable(this CommandType commandTypes)
        {
            var allTypes = Enum.GetValues(typeof(CommandType));
            // A member with value 0, if one is declared, would always be listed, because HasFlag
            // of zero is true; a composite member is listed when all of its bits are set.
            return allTypes
                .Cast<CommandType>()
                .Where(flag => commandTypes.HasFlag(flag));
        }
    }
}
