/*
 * Adds lookups that return a fallback value on a missing key, and converts a sequence of key/value
 * pairs into a dictionary.
 */
using System.Collections.Generic;
using System.Linq;

namespace PeldaRia.Utils
{
  public static class DictionaryExtensions
  {
    /// <summary>
    /// A key that is found returns its stored value, even if that value equals defVal.
    /// </summary>
    public static TValue GetValueOrDefault<TKey, TValue>(
      this IDictionary<TKey, TValue> dictionary, TKey key, TValue defVal = default) =>
      dictionary.TryGetValue(key, out var v) ? v : defVal;

    public static TValue GetValueOrDefault<TKey, TValue>(
      this Dictionary<TKey, TValue> dictionary, TKey key, TValue defVal = default) =>
      dictionary.TryGetValue(key, out var v) ? v : defVal;

    public static TValue GetValueOrDefault<TKey, TValue>(
      this SortedDictionary<TKey, TValue> dictionary, TKey key, TValue defVal = default) =>
      dictionary.TryGetValue(key, out var v) ? v : defVal;

    /// <summary>
    /// A null source returns null. A repeated key throws from ToDictionary.
    /// </summary>
    public static IDictionary<TKey, TValue> KeyValuePairToDictionary<TKey, TValue>(
      this IEnumerable<KeyValuePair<TKey, TValue>> thiz) =>
      thiz?.ToDictionary(i => i.Key, i => i.Value);
  }
}
