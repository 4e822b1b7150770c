/*
 * Loads the NLog configuration, choosing an asset name for the editor, the monitoring app, the
 * IsMpTestApp build or the default. For a given name it tries an XML file in the application data
 * path, then in streaming assets, then a Resources TextAsset. After that it reconfigures existing
 * loggers so they pick up the new rules.
 */
using System.IO;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core;
using AiUnity.Common.Patterns;
using UnityEngine;

namespace PeldaRia.Logging
{
    public static class LoggerConfigurator
    {
        private const string ConfigFileName = "NLog";
        private const string ConfigFileNameEditor = "NLogEditor";
        private const string ConfigFileNameMonitoring = "NLogMonitoring";
        private const string ConfigFileNameMpTest = "NLogMpTest";

        public static void Configure()
        {
            // The editor check comes first, so the editor uses NLogEditor even if a build flag is
            // set.
            if (Application.isEditor)
            {
                Configure(ConfigFileNameEditor);
            }
            else if (BuildConfig.IsMonitoringApp)
            {
                Configure(ConfigFileNameMonitoring);
            }
            else if (BuildConfig.IsMpTestApp)
            {
                Configure(ConfigFileNameMpTest);
            }
            else
            {
                Configure(ConfigFileName);
            }
        }

        public static void Configure(string assetName)
        {
            if (!LoadCustomConfig(assetName))
            {
                LoadDefaultConfig(assetName);
            }

            // Runs even when nothing was loaded, leaving the manager on its previous
            // configuration.
            Singleton<NLogManager>.Instance.ReconfigExistingLoggers();
        }

        private static bool LoadCustomConfig(string assetName)
        {
            string configPath = Path.Combine(BuildConfig.ApplicationDataPath, $"{assetName}.xml");
            string fallbackPath = Path.Combine(Application.streamingAssetsPath, $"{assetName}.xml");
            // For "NLog" it checks ApplicationDataPath/NLog.xml first and falls back to
            // StreamingAssets/NLog.xml only if the first is absent.
            if (!File.Exists(configPath))
            {
                if (!File.Exists(fallbackPath))
                {
                    return false;
                }

                configPath = fallbackPath;
            }

            Debug.Log($"Loading custom log config file: {configPath}");

            Singleton<NLogManager>.Instance.Configuration = new XmlLoggingConfiguration(configPath, true);
            return true;
        }

        private static void LoadDefaultConfig(string assetName)
        {
            TextAsset textAsset = Resources.Load<TextAsset>(assetName);
            if (textAsset == null)
            {
                // A missing resource returns silently, while a resource with empty text logs an
                // error.
                return;
            }

            string xmlRaw = textAsset.text;

            if (string.IsNullOrEmpty(xmlRaw))
            {
                Debug.LogError("Default log config not found.");
                return;
            }

            // Passes the XML text itself, with a null second argument, instead of a file path as
            // in LoadCustomConfig.
            Singleton<NLogManager>.Instance.Configuration = new XmlLoggingConfiguration(xmlRaw, null);
        }
    }
}
