/*
 * Holds one named translation bundle that loads two string tables lazily through
 * I18nResourceReader: a table for the current language and a default table from the language-less
 * root folder. Lookups try the language table first and then fall back to the default one. A
 * missing key, or a key whose value is not a string, is logged and returned as the key wrapped in
 * exclamation marks. SetLang drops both tables and clears the loaded flag, so the next lookup
 * reloads them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Sydenor.Backend.Storage;
using PeldaRia.Utils;
using static PeldaRia.Utils.StringUtils;

namespace Sydenor.Translation
{
    public class I18nBundle
    {
        readonly I18nResourceReader resourceReader;
        bool loaded;

        Dictionary<string, object> resource1; // locale strings
        Dictionary<string, object> resource; // defaults strings

        /// <summary>
        /// Lang is stored as given, without the empty-to-null step that SetLang applies, and
        /// nothing is loaded until the first lookup.
        /// </summary>
        public I18nBundle(string name, string lang = null, IStorageManager storageManager = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            Name         = name;
            Lang         = lang;
            loaded       = false;
            resourceReader      = new I18nResourceReader(name, storageManager);
        }

        string Name { get; }
        string Lang { get; set; }

        /// <summary>
        /// EmptyToNull is applied before the comparison, so setting the same language again keeps
        /// the loaded tables.
        /// </summary>
        public void SetLang(string lang)
        {
            lang = EmptyToNull(lang);
            if (Lang == lang) return;
            Lang         = lang;
            resource1    = resource = null;
            loaded       = false;
            Thread.MemoryBarrier();
        }

        public object GetObject(string key)
        {
            if (!loaded)
            {
                Load();
                loaded = true;
                Thread.MemoryBarrier(); // We must memory barrier here to ensure that bundle is initialised before it is assigned
            }

            // resource1 is null when no language is set or nothing was found, so the lookup falls
            // through to the defaults; a null value stored in resource1 falls through the same
            // way.
            object r = resource1?.GetValueOrDefault(key);
            if (r != null) return r;

            r = resource?.GetValueOrDefault(key);
            return r;
        }

        public string Get(string key)
        {
            TryGetString(key, out string s);
            return s;
        }

        /// <summary>
        /// When the key is missing, the placeholder comes back unformatted and args are ignored;
        /// for example, Get("x", 1) returns "!x!".
        /// </summary>
        public string Get(string key, params object[] args)
        {
            if (!TryGetString(key, out string s)) return s;
            return string.Format(s, args);
        }

        bool TryGetString(string key, out string value)
        {
            if (GetObject(key) is string s)
            {
                value = s;
                return true;
            }

            value = MissingKeyValue(key);
            return false;
        }

        /// <summary>
        /// Logs the key and bundle name, then wraps the key, so key "title" gives "!title!".
        /// </summary>
        string MissingKeyValue(string key)
        {
            I18nUtils.LogError("Missing key: " + key + " in: " + Name);
            return "!" + key + "!";
        }

        void Load()
        {
            // A language table is loaded only when Lang is non-null, through Load, which prefers
            // storage over built-in resources; the default table is always read from built-in
            // resources in the root folder.
            resource1 = Lang != null ? resourceReader.Load(Lang) : null;
            resource  = resourceReader.LoadResource(null);
        }
    }
}
