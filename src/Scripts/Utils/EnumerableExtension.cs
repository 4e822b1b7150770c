/*
 * Runs an action on each element in enumeration order. A null sequence does nothing.
 */
using System;
using System.Collections.Generic;

namespace PeldaRia.Utils
{
    public static class EnumerableExtension
    {
        public static void ForEach<T> (this IEnumerable<T> source, Action<T> action)
        {
            if (source == null) return;
            foreach (T element in source)
                action(element);
        }
    }
}
