/*
 * Builds the User-Agent string once, on first use. It combines a fixed app token, the OS version,
 * the platform name and the Unity application version. Each part is read through its own Lazy, so
 * each source is queried at most once per process.
 */
using System;
using Sydenor.Backend.Platform;
using UnityEngine;

namespace Sydenor.Backend.Http
{
    public static class UserAgentProvider
    {
        private const string App = "ROUVYAPP/1.0";
        
        /// <summary>
        /// Lazy computes the value once, on first read, and later reads return the cached string.
        /// </summary>
        private static readonly Lazy<string> userAgent = new Lazy<string>(GetUserAgent);
        public static string UserAgent => userAgent.Value;

        private static readonly Lazy<string> osVersion = new Lazy<string>(GetOsVersion);
        private static string OsVersion => osVersion.Value;
        
        private static readonly Lazy<string> deviceModel = new Lazy<string>(GetDeviceModel);
        private static string DeviceModel => deviceModel.Value;
        
        private static readonly Lazy<string> platform = new Lazy<string>(GetPlatform);
        private static string Platform => platform.Value;

        private static readonly Lazy<string> appVersion = new Lazy<string>(GetAppVersion);
        private static string AppVersion => appVersion.Value;

        private static string GetUserAgent()
        {
            // With OS "X", platform "P" and version "1.2", the result is the app token followed by
            // " (X) P/1.2".
            return $"{App} ({OsVersion}) {Platform}/{AppVersion}";
        }

        private static string GetPlatform()
        {
            return PlatformMethods.GetPlatform();
        }

        private static string GetOsVersion()
        {
            return PlatformMethods.OperatingSystem();
        }

        private static string GetAppVersion()
        {
            // Unity's application version string for the running build.
            return Application.version;
        }

        private static string GetDeviceModel()
        {
            return PlatformMethods.DeviceModel();
        }
    }
}
