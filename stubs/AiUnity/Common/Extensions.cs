// Stand-in for the extension methods of AiUnity.Common.Extensions (AiUnity.Common asset) that the client calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace AiUnity.Common.Extensions
{
    public static class EnumExtensions
    {
        // True when every bit of flag is set in value.
        public static bool Has<T>(this T value, T flag) where T : struct, Enum
        {
            return value.HasFlag(flag);
        }
    }

    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }

    public static class LinqExtensions
    {
        public static bool IsNullOrEmpty(this IEnumerable source)
        {
            if (source == null)
            {
                return true;
            }
            IEnumerator enumerator = source.GetEnumerator();
            try
            {
                return !enumerator.MoveNext();
            }
            finally
            {
                (enumerator as IDisposable)?.Dispose();
            }
        }

        // Index of the first element equal to item, -1 when there is none.
        public static int IndexOf<T>(this IEnumerable<T> source, T item)
        {
            int index = 0;
            foreach (T element in source)
            {
                if (EqualityComparer<T>.Default.Equals(element, item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }
    }
}
