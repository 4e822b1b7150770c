using System;
using PeldaRia;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.Backend.Platform
{
    /// <summary>
    ///     Provides collection of platform methods.
    /// </summary>
    public abstract class PlatformMethods
    {
        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// Lazy computes the id once; with the default mode an exception from GetDeviceId is cached
        /// and rethrown on every later call.
        /// </summary>
        private readonly Lazy<string> deviceIdLazy;

        public PlatformMethods()
        {
            deviceIdLazy = new Lazy<string>(GetDeviceId);
        }

        public void Init()
        {
            // Forces the device id, so an unsupported identifier or platform throws here.
            log.Info("Device id: " + DeviceId());
        }

        /// <returns>
        ///     Operating system family, name, and version.
        /// </returns>
        public static string OperatingSystem()
        {
            return SystemInfo.operatingSystem;
        }

        /// <returns>
        ///     Device model (i.e. iPhone).
        /// </returns>
        public static string DeviceModel()
        {
            return SystemInfo.deviceModel;
        }

        /// <returns>
        ///     A computer's network name.
        /// </returns>
        public static string MachineName()
        {
            return Environment.MachineName;
        }

        public string DeviceId()
        {
            return deviceIdLazy.Value;
        }

        /// <summary>
        ///     On platforms that support it, this will bring the app window to front.
        ///     In other platforms, nothing will happen.
        /// </summary>
        public virtual void BringAppWindowToFront()
        {
        }

        protected virtual string GetDeviceId()
        {
            var deviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier;
            // "n/a" is the value Unity reports when no unique identifier is available.
            if (deviceUniqueIdentifier == "n/a")
                throw new InvalidOperationException("deviceUniqueIdentifier not supported");

            var platform = GetPlatform();
            // Format is identifier, underscore, platform name, so the same identifier on two
            // platforms yields different ids.
            return deviceUniqueIdentifier + "_" + platform;
        }

        /// <summary>
        /// It can be: ANDROID, IOS, OSX, TVOS, WINDOWS.
        /// </summary>
        public static string GetPlatform()
        {
            // Editor and player builds map to the same name; any other platform, such as Linux or
            // WebGL, throws.
            var platform = Application.platform;
            switch (platform)
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    return "WINDOWS";
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    return "OSX";
                case RuntimePlatform.Android:
                    return "ANDROID";
                case RuntimePlatform.IPhonePlayer:
                    return "IOS";
                case RuntimePlatform.tvOS:
                    return "TVOS";
                default:
                    throw new InvalidOperationException("Unknown platform: " + platform);
            }
        }

        /// <returns>
        /// Application version with build number.
        /// </returns>
        public static string GetApplicationVersionWithBuild()
        {
            // Shape is the Unity version string, a dot, then the build number.
            return Application.version + "." + BuildConfig.BuildNumber;
        }

        /// <summary>
        /// Should the app ask about location permission, because it may not be by default
        /// enabled in this platform.
        /// </summary>
        public virtual bool ShouldCheckLocationPermission()
        {
            return false;
        }

        /// <summary>
        ///  You must call <see cref="ShouldCheckLocationPermission"/> first or hang on exceptions.
        /// </summary>
        public virtual void AskLocationPermission()
        {
            // default behaviour is do nothing
        }

        /// <summary>
        ///  You must call <see cref="ShouldCheckLocationPermission"/> first or hang on exceptions.
        /// </summary>
        /// <returns>Location permission successfully alowed.</returns>
        public virtual bool CheckLocationPermission()
        {
            return true;
        }
    }
}
