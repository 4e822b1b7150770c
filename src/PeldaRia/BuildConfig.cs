using UnityEngine;

namespace PeldaRia
{
    /// <summary>
    /// What this build is: its platform, configuration and app variant.
    /// </summary>
    public static class BuildConfig
    {
        /// <summary>
        /// Build number appended to the application version (<see cref="Application.version"/>).
        /// </summary>
        public const int BuildNumber = 0;

        /// <summary>
        /// Debug builds enable developer features; this is a Release build.
        /// </summary>
        public const bool IsDebug = false;

        /// <summary>
        /// Builds made for deployment to users (not run from the editor, not a debug build).
        /// </summary>
        public static bool IsDeploymentBuild => !IsEditor && !IsDebug;

        public const bool IsLorvavoApp = false;

        public const bool IsMonitoringApp = false;

        public const bool IsMpTestApp = false;

        public static bool IsEditor => Application.isEditor;

        public static bool IsOsx => Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor;

        public static bool IsWin => Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor;

        public static bool IsAndroid => Application.platform == RuntimePlatform.Android;

        public static bool IsIOs => Application.platform == RuntimePlatform.IPhonePlayer;

        public static bool IsTvOs => Application.platform == RuntimePlatform.tvOS;

        /// <summary>
        /// Folder of the application's own data (logging config, config.ini override, data dir).
        /// </summary>
        public static string ApplicationDataPath => Application.persistentDataPath;
    }
}
