/*
 * Converts between plain values and the dictionaries and lists that a JSON parser returns. Format
 * and FormatArray render values with invariant culture for output. On reading, each typed getter
 * goes through GetValue, which gives null for a null dictionary or a missing key. It then goes
 * through GetParsedValue, which falls back to the default only for null, so a present but
 * unconvertible value throws. The nullable getters add a text check first, and ParseList and
 * ParseToSortedSet map arrays while dropping null results.
 */
namespace Sydenor.Backend.Api
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Globalization;
    using global::System.Linq;
    using global::PeldaRia.Utils;
    using global::Sydenor.Backend.Utils;

    /// <summary>
    /// Kontrukce pro serializaci a deserializaci JSON.
    /// </summary>
    public static class JsonConvertor
    {
        //########################### SERIALIZACE ############################

        public static string Format(object value)
        {
            // Invariant culture keeps a dot as the decimal separator regardless of device locale;
            // for example, 1.5 formats as 1.5, and null gives an empty string.
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static string FormatArray<T>(IEnumerable<T> values)
        {
            if (values == null)
                return null;
            // Each item goes through Format with no quoting. For example, ints 1 and 2 give [1,2],
            // an empty sequence gives [], and a null one gives null.
            var array = string.Join(",", values.Select(v => Format(v)));
            return "[" + array + "]";
        }


        //########################### DESERIALIZACE ##########################

        public static object GetValue(IDictionary<string,object> json, string key)
        {
            if (json == null)
                return null;

            //metoda vrací null pokud klíč neexistuje
            return json.GetValueOrDefault(key);
        }

        public static IDictionary<string, object> GetJsonObject(this IDictionary<string, object> json, string key)
        {
            // A value of the wrong type gives null just like a missing key, because the as-cast
            // yields null.
            return GetValue(json, key) as IDictionary<string, object>;
        }

        public static IList<object> GetJsonArray(this IDictionary<string, object> json, string key)
        {
            return GetValue(json, key) as IList<object>;
        }

        public static string GetString(this IDictionary<string, object> json, string key, string defVal = null)
        {
            // Any non-null value becomes its ToString text, so the number 5 comes back as "5"
            // rather than the default.
            return GetParsedValue<string>(json, key, v => v.ToString(), defVal);
        }

        public static int GetInt(this IDictionary<string, object> json, string key, int defVal = 0)
        {
            return GetParsedValue<int>(json, key, ParseInt, defVal);
        }

        public static int? GetIntNullable(IDictionary<string, object> json, string key)
        {
            return ConvertToNullable<int>(json, key, ParseInt);
        }

        public static int ParseInt(object value)
        {
            // Convert accepts numbers and numeric strings. For example, 3.7 rounds to 4, the
            // string "3.7" throws FormatException, and values beyond int range throw
            // OverflowException.
            return System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public static long GetLong(this IDictionary<string, object> json, string key, long defVal = 0)
        {
            return GetParsedValue(json, key, ParseLong, defVal);
        }

        public static long ParseLong(object value)
        {
            return System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        public static double GetDouble(this IDictionary<string, object> json, string key, double defVal = 0.0)
        {
            return GetParsedValue<double>(json, key, ParseDouble, defVal);
        }

        public static double? GetDoubleNullable(IDictionary<string, object> json, string key)
        {
            return ConvertToNullable<double>(json, key, ParseDouble);
        }

        public static double ParseDouble(object value)
        {
            return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        public static float GetFloat(this IDictionary<string, object> json, string key, float defVal = 0.0f)
        {
            return GetParsedValue<float>(json, key, ParseFloat, defVal);
        }

        public static float? GetFloatNullable(IDictionary<string, object> json, string key)
        {
            return ConvertToNullable<float>(json, key, ParseFloat);
        }

        public static float ParseFloat(object value)
        {
            return System.Convert.ToSingle(value, CultureInfo.InvariantCulture);
        }

        public static bool GetBool(this IDictionary<string, object> json, string key, bool defVal = false)
        {
            return GetParsedValue<bool>(json, key, ParseBool, defVal);
        }

        public static bool? GetBoolNullable(IDictionary<string, object> json, string key)
        {
            return ConvertToNullable<bool>(json, key, ParseBool);
        }

        public static bool ParseBool(object value)
        {
            // Accepts true or false text in any letter case, or a number where non-zero means
            // true; other strings throw.
            return System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public static DateTime GetDateTimeUtc(this IDictionary<string, object> json, string key, DateTime defVal = default(DateTime))
        {
            return GetParsedValue(json, key, DateTimeUtils.ParseDateTimeUtc, defVal);
        }

        public static DateTime GetDate(IDictionary<string, object> json, string key, DateTime defVal=default(DateTime))
        {
            return GetParsedValue(json, key, DateTimeUtils.ParseDate, defVal);
        }

        public static List<T> ParseList<J, T>(IEnumerable<object> jsonArray, Func<J, T> parseFunc)
        {
            if (jsonArray == null)
                return new List<T>(0);

            // Copies the sequence once into an array so the list can be sized up front.
            var array = jsonArray.ToArray();
            var list = new List<T>(array.Length);
            // foreach casts each item to J, so an element of another type throws
            // InvalidCastException instead of being skipped.
            foreach (J item in array)
            {
                T parsed = parseFunc(item);
                // Null results are dropped; for a non-nullable value type T the check is always
                // true, so every item is kept.
                if (parsed != null)
                    list.Add(parsed);
            }

            return list;
        }

        public static List<T> ParseList<T>(this IEnumerable<object> jsonArray, Func<IDictionary<string, object>, T> parseFunc)
        {
            return ParseList<IDictionary<string, object>, T>(
                jsonArray,
                parseFunc
            );
        }

        public static SortedSet<T> ParseToSortedSet<J, T>(IEnumerable<object> jsonArray, Func<J, T> parseFunc, IComparer<T> comparer = null)
        {
            //pokud je k dispozici pole, parsuje do do SortedSet

            if (jsonArray == null)
                return new SortedSet<T>();

            var array = jsonArray.ToArray();
            // A null comparer falls back to Comparer<T>.Default; items the comparer treats as
            // equal are kept only once.
            var set = new SortedSet<T>(comparer);
            foreach (J item in array)
            {
                T parsed = parseFunc(item);
                if (parsed != null)
                    set.Add(parsed);
            }

            return set;
        }

        //########################### UTILS METODY ##########################

        static T GetParsedValue<T>(IDictionary<string, object> json, string key, Func<object, T> parseFunc, T defVal = default(T))
        {
            var valueRaw = GetValue(json, key);
            // The default is used only for a missing or null value, never for one that fails to
            // parse.
            return (valueRaw != null) ? parseFunc(valueRaw) : defVal;
        }

        public static T? ConvertToNullable<T>(IDictionary<string, object> json, string key, Func<object, T> parseFunc) where T : struct
        {
            // Reads the value as text first, so empty text or the word null in any case, with
            // padding ignored, counts as absent. For example, "" and " NULL " give null, while a
            // number 5 is then parsed from the raw value, not from the trimmed text.
            string s = GetString(json, key);
            
            if (string.IsNullOrEmpty(s))
                return null;

            s = s.Trim();
            if (s.Equals("null", StringComparison.OrdinalIgnoreCase))
                return null;

            return GetParsedValue<T>(json, key, parseFunc, default(T));
        }

    }
}
