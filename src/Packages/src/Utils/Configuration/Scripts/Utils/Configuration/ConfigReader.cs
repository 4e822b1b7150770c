/*
 * Reads key=value configuration from files or strings into one case-insensitive StringDictionary.
 * Values build up across calls, so a later source overrides an earlier one for the same key until
 * Clear is called. Failures are logged, not thrown.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using AiUnity.NLog.Core;
using JetBrains.Annotations;
using PeldaRia.Logging;

namespace Sydenor.Backend.Settings
{
    public class ConfigReader
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private static bool Debug => log.IsDebugEnabled;

        private readonly StringDictionary values = new StringDictionary();

        /// <summary>
        /// A null or empty path, or a file that doesn't exist, is skipped without logging. When
        /// debug logging is on, the whole file is read once more just to log it.
        /// </summary>
        public void ParseFile(String filePath)
        {
            if (String.IsNullOrEmpty(filePath))
            {
                return;
            }

            FileInfo configFile = new FileInfo(filePath);
            if (!configFile.Exists)
            {
                return;
            }

            try
            {
                if (Debug)
                {
                    log.Debug($"Custom config file \"{filePath}\":\n" + File.ReadAllText(filePath));
                }

                using (StreamReader sr = new StreamReader(filePath, Encoding.UTF8))
                {
                    Parse(sr, filePath);
                }
            }
            catch (Exception e)
            {
                log.Error(e, $"Error opening file: {filePath}");
            }
        }

        public void ParseString(string str, string context)
        {
            if (String.IsNullOrWhiteSpace(str))
            {
                return;
            }

            using (TextReader reader = new StringReader(str))
            {
                Parse(reader, context);
            }
        }

        /// <summary>
        /// Errors are caught per source, so lines read before a failure stay in the dictionary.
        /// </summary>
        private void Parse(TextReader reader, string context)
        {
            try
            {
                string l;
                int lineNumber = 0;
                while ((l = reader.ReadLine()) != null)
                {
                    lineNumber++;

                    if (String.IsNullOrWhiteSpace(l))
                    {
                        continue;
                    }

                    // Comment markers count only at the very start of the line. A line like "  #
                    // x" reaches the separator check.
                    if (l.StartsWith(";") || l.StartsWith("#"))
                    {
                        continue;
                    }

                    // The split is at the first '='. The line "a = b=c" gives key "a" and value
                    // "b=c". A line starting with '=' (sep 0) is rejected along with lines that
                    // have no '='.
                    int sep = l.IndexOf("=");
                    if (sep <= 0)
                    {
                        log.Warn($"config line has no = char, file: {context}:{lineNumber}");
                        continue;
                    }

                    string key = l.Substring(0, sep).Trim();
                    string val = l.Substring(sep + 1).Trim();

                    if (String.IsNullOrWhiteSpace(key))
                    {
                        log.Warn($"config line has empty key, file: {context}:{lineNumber}");
                        continue;
                    }

                    // A repeated key overwrites the earlier value. An empty value such as "a=" is
                    // stored as an empty string.
                    values[key] = val;
                }
            }
            catch (Exception e)
            {
                log.Error(e, $"Error parsing file: {context}");
            }
        }
        
        /// <summary>
        /// The default is returned only when the key is missing. A key with an empty value returns
        /// the empty string.
        /// </summary>
        public string GetValue(string key, [CanBeNull] string defaultValue = null)
        {
            if (!values.ContainsKey(key))
            {
                return defaultValue;
            }

            return values[key];
        }

        public void Clear()
        {
            values.Clear();
        }
    }
}
