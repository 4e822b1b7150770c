/*
 * Loads JSON text assets from Unity Resources. When the named asset is missing, it logs a warning
 * and returns default(TResult).
 */
using fastJSON;
using PeldaRia.Logging;
using System;
using UnityEngine;

namespace Sydenor.Backend.Utils {
    public static class ResourceUtils {
        public static TResult FromJsonResource<TParam, TResult>(string resourceName, Func<TParam, TResult> parseFunction) {
            var resource = Resources.Load<TextAsset>(resourceName);
            if (resource == null) {
                log.Warn($"Resource \"{resourceName}\" not found");
                return default;
            }
            var obj = JSON.Parse(resource.text);
            // JSON.Parse yields fastJSON's generic form, such as dictionaries and lists, so TParam
            // must match that shape or the cast throws InvalidCastException.
            return parseFunction((TParam) obj);
        }

        public static TResult FromJsonResource<TResult>(string resourceName) {
            var resource = Resources.Load<TextAsset>(resourceName);
            if (resource == null) {
                log.Warn($"Resource \"{resourceName}\" not found");
                return default;
            }
            // Deserializes straight into TResult without a parse callback.
            return JSON.ToObject<TResult>(resource.text);
        }

        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();
    }
}
