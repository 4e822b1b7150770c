using System;
using AiUnity.NLog.Core;
using fastJSON;
using PeldaRia.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Storage
{
    /// <summary>
    /// Objects stored as JSON (fastJSON), optionally encrypted with <see cref="SimpleCryptor"/>.
    /// </summary>
    public static class StorageManagerExtension
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <returns>
        /// The stored object, or default when the key has no value or its value cannot be read
        /// (such a value is moved aside by <see cref="IStorageManager.MoveError"/>).
        /// </returns>
        public static T LoadJson<T>(this IStorageManager storage, string key)
        {
            string str = storage.LoadString(key);
            if (string.IsNullOrEmpty(str))
            {
                return default;
            }

            try
            {
                if (IsEncrypted(str))
                {
                    str = SimpleCryptor.Decrypt(str);
                }

                return JSON.ToObject<T>(str);
            }
            catch (Exception e)
            {
                log.Error(e, $"Unable to load {typeof(T).Name} from key: {key}, error: {e.Message}");
                storage.MoveError(key);
                return default;
            }
        }

        public static void SaveJson(this IStorageManager storage, string key, object data, bool encrypt = false)
        {
            string str = JSON.ToJSON(data);
            if (AppConfig.StorageNiceJson)
            {
                str = JSON.Beautify(str);
            }

            if (encrypt)
            {
                str = SimpleCryptor.Encrypt(str);
            }

            storage.SaveString(key, str);
        }

        /// <summary>
        /// Stored JSON is an object or an array; anything else is the Base64 text of an encrypted one.
        /// </summary>
        private static bool IsEncrypted(string str)
        {
            string trimmed = str.TrimStart();
            return !trimmed.StartsWith("{") && !trimmed.StartsWith("[") && trimmed != "null";
        }
    }
}
