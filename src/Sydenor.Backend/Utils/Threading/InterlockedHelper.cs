/*
 * Gives atomic reads by calling CompareExchange with equal compare and replacement values, which
 * returns the current value and writes back only what was already there.
 */
using System.Threading;

namespace Sydenor.Backend.Utils.Threading
{
    public static class InterlockedHelper
    {
        public static int Read(ref int location)
        {
            return Interlocked.CompareExchange(ref location, 0, 0);
        }

        public static T Read<T>(ref T location) where T : class
        {
            return Interlocked.CompareExchange(ref location, null, null);
        }
    }
}
