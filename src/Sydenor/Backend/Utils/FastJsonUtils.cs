/*
 * Bridges fastJSON's parsed form, which is nested string-keyed dictionaries and object lists, to
 * typed objects. Conversion round-trips through text: the generic structure is serialized with
 * JSON.ToJSON and read back with JSON.ToObject<T>. The embedded $type entries decide the concrete
 * types unless they are stripped first, either recursively by RemoveTypesFromJson or only at the
 * top level by passing useSavedType false.
 */
using fastJSON;
using Sydenor.Backend.Api;
using System.Collections.Generic;

namespace Sydenor.Backend.Utils {
    public static class FastJsonUtils {
        public static void RemoveTypesFromJson(this IDictionary<string, object> dict) {
            // Removing the key before looping over Values means the dictionary is not modified
            // while it is being enumerated.
            dict.Remove("$type");

            foreach (var value in dict.Values) {
                if (value is IDictionary<string, object> valueAsDictionary) {
                    RemoveTypesFromJson(valueAsDictionary);
                } else if (value is IList<object> valueAsList) {
                    RemoveTypesFromJson(valueAsList);
                }
            }
        }

        public static void RemoveTypesFromJson(IList<object> list) {
            foreach (var value in list) {
                if (value is IDictionary<string, object> valueAsDictionary) {
                    RemoveTypesFromJson(valueAsDictionary);
                } else if (value is IList<object> valueAsList) {
                    RemoveTypesFromJson(valueAsList);
                }
            }
        }

        /// <summary>
        /// A null child yields default(T), while a scalar child such as a string or number throws
        /// NotSupportedException.
        /// </summary>
        public static T ConvertJsonToObject<T>(this IDictionary<string, object> dict, string fieldName, bool useSavedType = true) {
            var child = JsonConvertor.GetValue(dict, fieldName);

            if (child != null) {
                switch (child) {
                    case IDictionary<string, object> valueAsDictionary:
                        return ConvertJsonToObject<T>(valueAsDictionary, useSavedType);
                    case IList<object> valueAsList:
                        // The list path takes no useSavedType, so type entries inside the list are
                        // kept.
                        return ConvertJsonToObject<T>(valueAsList);
                    default:
                        throw new System.NotSupportedException();
                }
            }

            return default;
        }

        public static T ConvertJsonToObject<T>(this IDictionary<string, object> dict, bool useSavedType = true) {
            // Mutates the caller's dictionary and removes only its top-level $type, not the ones
            // in nested objects.
            if (!useSavedType) {
                dict.Remove("$type");
            }
            return JSON.ToObject<T>(JSON.ToJSON(dict));
        }

        public static T ConvertJsonToObject<T>(IList<object> list) {
            return JSON.ToObject<T>(JSON.ToJSON(list));
        }
    }
}
