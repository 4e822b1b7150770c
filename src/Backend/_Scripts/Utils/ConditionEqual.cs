/*
 * Passes when the value, cast to string, equals the string returned by the supplied function,
 * which is called anew on every validation.
 */
using System;

namespace Sydenor.Utils
{
    public class ConditionEqual : Condition
    {
        private readonly Func<string> getStringToCompare;

        public ConditionEqual(Func<string> getStringToCompare, string message) : base(message)
        {
            this.getStringToCompare = getStringToCompare;
        }

        public override bool Validate(object value)
        {
            return getStringToCompare() == (string)value;
        }
    }
}
