/*
 * Loads translation tables for one bundle name as JSON dictionaries, from the storage manager or
 * from Unity built-in text resources, under an I18n folder with an optional language subfolder.
 * Load tries storage first and falls back to resources, while LoadResource reads only resources.
 * Both paths go through Parse, which logs bad JSON, returns null for it, and drops any entry whose
 * value is a nested object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Caliburn.Micro;
using Sydenor.Backend.Storage;
using fastJSON;
using UnityEngine;

namespace Sydenor.Translation
{
    public class I18nResourceReader
    {
        const string ResourceDir = "I18n";
        readonly IStorageManager          storeManager;
        readonly string                   name;

        public I18nResourceReader(string name, IStorageManager storeManager)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));

            this.name    = name;
            // Falls back to the IoC container when no storage manager is passed.
            this.storeManager = storeManager ?? IoC.Get<IStorageManager>();
        }

        public Dictionary<string, object> Load(string lang)
        {
            Dictionary<string, object> r = LoadStorage(lang);
            if (r != null) return r;

            r = LoadResource(lang);
            return r;
        }

        public Dictionary<string, object> LoadResource(string lang)
        {
            string langPath  = BuildRelativeLangPath(lang);
            // Resources.Load paths carry no extension, so the name's extension is stripped; for
            // example, "Menu.json" with lang "de" looks up "Menu" in the I18n/de folder. A missing
            // asset or empty text yields null.
            string path      = langPath + "/" + Path.GetFileNameWithoutExtension(name);
            string resource  = Resources.Load<TextAsset>(path)?.text;
            if (!string.IsNullOrEmpty(resource))
                return Parse(resource, path);

            return null;
        }

        public static string BuildRelativeLangPath(string lang)
        {
            // A null or empty lang maps to the root I18n folder, which holds the default tables.
            if (!string.IsNullOrEmpty(lang))
                return Path.Combine(ResourceDir, lang);
            return ResourceDir;
        }

        Dictionary<string, object> LoadStorage(string lang)
        {
            // Unlike LoadResource, the storage path keeps the full name, including any extension.
            string path = Path.Combine(BuildRelativeLangPath(lang), name);
            string str = null;
            try
            {
                // A missing file or folder counts as absent without logging, and any other read
                // error is logged. In each case null is returned, which lets Load fall back to
                // resources.
                str = storeManager.LoadString(path);
            }
            catch (FileNotFoundException)
            {
            }
            catch (DirectoryNotFoundException)
            {
            }
            catch (Exception e)
            {
                I18nUtils.LogError("Failed to read file: " + path + " from storage, error: " + e.Message);
            }

            if (!string.IsNullOrEmpty(str))
            {
                return Parse(str, name);
            }

            return null;
        }

        static Dictionary<string, object> Parse(string str, string name)
        {
            Dictionary<string, object> r = null;
            try
            {
                // A top-level JSON value that is not an object turns into null through the as
                // cast, and null is returned without a log entry.
                r = JSON.Parse(str) as Dictionary<string, object>;
            }
            catch (Exception e)
            {
                I18nUtils.LogError("Failed to parse resource: " + name + ", error: " + e.Message);
            }

            if (r == null) return null;

            // Keys are collected first and removed after the loop, because a Dictionary cannot be
            // changed while it is being enumerated.
            List<string> invalid = new List<string>();
            foreach (var entry in r)
            {
                if (entry.Value is Dictionary<string, object>)
                {
                    string key = entry.Key;
                    I18nUtils.LogError("Value cannot be object (use of Context is forbidded): " + key);
                    invalid.Add(key);
                }
            }

            foreach (string key in invalid)
            {
                r.Remove(key);
            }

            return r;
        }
    }
}
