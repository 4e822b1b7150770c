/*
 * Maps Unity runtime platforms to GaAppType and formats the app name that LogGaEvent attaches to
 * every event.
 */
using UnityEngine;

namespace Sydenor.Backend.Analytics.GoogleAnalytic {
    public static class GaAppTypeExtension {
        private const string GaAppTypeStringTemplate = "SYDENOR-AR";
        
        public static string GaAppTypeString(this GaAppType thiz) {
            // Joins the prefix and the enum member name with an underscore, so GaAppType.Android
            // gives "SYDENOR-AR_Android".
            return GaAppTypeStringTemplate + "_" + thiz;
        }

        public static GaAppType FromRuntimePlatform(RuntimePlatform platform) {
            // Editor and player builds on Windows and macOS map to the same type. Any platform not
            // listed, such as a Linux or WebGL build, becomes Unknown.
            switch (platform) {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return GaAppType.Desktop;
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    return GaAppType.OSX;
                case RuntimePlatform.Android:
                    return GaAppType.Android;
                case RuntimePlatform.IPhonePlayer:
                    return GaAppType.iOS;
                case RuntimePlatform.tvOS:
                    return GaAppType.tvOS;
                default:
                    return GaAppType.Unknown;
            }
        }
    }
}
