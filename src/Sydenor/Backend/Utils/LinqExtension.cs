/*
 * Two LINQ extensions: a key-based set difference and an order-sensitive hash over a sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Utils {
    public static class LinqExtension {
        public static IEnumerable<TSource> ExceptBy<TSource, TKey>(this IEnumerable<TSource> source, IEnumerable<TSource> other, Func<TSource, TKey> keySelector) {
            var hashSet = new HashSet<TKey>(other.Select(keySelector));
            foreach (TSource item in source) {
                // HashSet.Add also records each yielded key, so a later source item whose key was
                // already seen is skipped as well.
                if (hashSet.Add(keySelector(item))) {
                    yield return item;
                }
            }
        }

        public static int GetEnumerableHashCode<T>(this IEnumerable<T> flags) {
            if (flags == null) {
                return 0;
            }
            // Multiplication binds tighter than XOR. An empty sequence hashes to 377, and one item
            // with hash 1 gives 397*377 ^ 1 = 149668.
            return flags.Aggregate(377, (current, item) => 397 * current ^ item.GetHashCode());
        }
    }
}
