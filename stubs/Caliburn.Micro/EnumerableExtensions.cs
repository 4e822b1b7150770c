// Stand-in for Caliburn.Micro's EnumerableExtensions: the Apply extension that the client calls.
using System;
using System.Collections.Generic;

namespace Caliburn.Micro
{
    public static class EnumerableExtensions
    {
        // Runs the action on every element.
        public static void Apply<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            foreach (var item in enumerable)
            {
                action(item);
            }
        }
    }
}
