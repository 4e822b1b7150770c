using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Storage
{
    /// <summary>
    /// Stores strings (JSON) in files under <see cref="AppConfig.DataDir"/>. A key is a path made of parts separated
    /// by '/' (see <see cref="CreateKey"/>); its value is kept in the file "key.json", and the keys under it
    /// in the directory "key".
    /// </summary>
    public class StorageManager : IStorageManager
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private const char KeySeparator = '/';
        private const string FileExtension = ".json";
        private const string ErrorExtension = ".error";
        private const string UsersKey = "users";

        private readonly string dataDir;
        private readonly object fileAccessLock = new object();

        public StorageManager()
        {
            dataDir = AppConfig.DataDir;
        }

        #region Keys

        public static string CreateKey(params object[] parts)
        {
            return string.Join(KeySeparator.ToString(), parts.Select(p => Convert.ToString(p, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Key of the directory with the data of all users.
        /// </summary>
        public static string CreateUserKey()
        {
            return CreateKey(UsersKey);
        }

        public static string CreateUserKey(int userId, params object[] parts)
        {
            return CreateKey(new object[] { UsersKey, userId }.Concat(parts).ToArray());
        }

        #endregion

        public string LoadString(string key)
        {
            string path = GetFilePath(key);
            lock (fileAccessLock)
            {
                if (!File.Exists(path))
                {
                    return null;
                }

                return File.ReadAllText(path);
            }
        }

        public void SaveString(string key, string str)
        {
            string path = GetFilePath(key);
            lock (fileAccessLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, str);
            }
        }

        /// <summary>
        /// Moves the value of the key aside (to a ".error" file) so that it is no longer loaded.
        /// </summary>
        public void MoveError(string key)
        {
            string path = GetFilePath(key);
            lock (fileAccessLock)
            {
                if (!File.Exists(path))
                {
                    return;
                }

                string errorPath = path + ErrorExtension;
                log.Warn($"Moving invalid data of key {key} to {errorPath}");
                File.Copy(path, errorPath, true);
                File.Delete(path);
            }
        }

        public void Delete(string key)
        {
            string path = GetFilePath(key);
            lock (fileAccessLock)
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }

        /// <summary>
        /// Deletes the value of the key and all keys under it.
        /// </summary>
        public void DeleteAll(string key)
        {
            string dirPath = GetDirPath(key);
            lock (fileAccessLock)
            {
                if (Directory.Exists(dirPath))
                {
                    Directory.Delete(dirPath, true);
                }
            }

            Delete(key);
        }

        /// <summary>
        /// Finds the lowest positive number whose key (made by <paramref name="format"/>) is not used.
        /// </summary>
        public int FindNewKey(Func<int, string> format)
        {
            lock (fileAccessLock)
            {
                int i = 1;
                while (File.Exists(GetFilePath(format(i))) || Directory.Exists(GetDirPath(format(i))))
                {
                    i++;
                }

                return i;
            }
        }

        /// <summary>
        /// Names of the keys right under the key: those that have keys under them and,
        /// when <paramref name="searchLeaves"/> is set, those that have a value.
        /// </summary>
        public IEnumerable<string> GetSubKeys(string key, bool searchLeaves = true)
        {
            string dirPath = GetDirPath(key);
            lock (fileAccessLock)
            {
                if (!Directory.Exists(dirPath))
                {
                    return Enumerable.Empty<string>();
                }

                IEnumerable<string> subKeys = Directory.GetDirectories(dirPath).Select(Path.GetFileName);
                if (searchLeaves)
                {
                    subKeys = subKeys.Concat(Directory.GetFiles(dirPath, "*" + FileExtension).Select(Path.GetFileNameWithoutExtension));
                }

                return subKeys.Distinct().ToList();
            }
        }

        private string GetDirPath(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            return Path.Combine(dataDir, key.Replace(KeySeparator, Path.DirectorySeparatorChar));
        }

        private string GetFilePath(string key)
        {
            return GetDirPath(key) + FileExtension;
        }
    }
}
