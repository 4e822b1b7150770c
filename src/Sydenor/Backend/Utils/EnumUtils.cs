/*
 * Generic helpers that check, list and convert values of one enum type T.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Utils {
    public static class EnumUtils<T> where T: struct, Enum {

        public static bool IsDefined(object value) => Enum.IsDefined(typeof(T), value);

        public static bool IsDefined(T value) => Enum.IsDefined(typeof(T), value);

        public static IEnumerable<T> GetValues() => Enum.GetValues(typeof(T)).Cast<T>();

        /// <summary>
        /// Only values that Enum.IsDefined accepts are converted, so a number with no named member
        /// fails and leaves result at default.
        /// </summary>
        public static bool TryConvert(object value, out T result) {
            if (IsDefined(value)) {
                result = (T) Enum.ToObject(typeof(T), value);
                return true;
            }
            result = default;
            return false;
        }

        /// <summary>
        /// Enum.TryParse also accepts numeric strings, including numbers with no named member, so
        /// this overload can succeed where the object overload fails.
        /// </summary>
        public static bool TryConvert(string value, out T result, bool ignoreCase = false) {
            return Enum.TryParse(value, ignoreCase, out result);
        }
    }
}
