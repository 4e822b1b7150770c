/*
 * Built-in configuration texts, each made of Key = value lines. Release holds the shared keys and
 * ReleasePlatform holds the platform keys, and five of the eight constants are null, so code that
 * reads them must handle a missing text.
 */
namespace Sydenor.Backend.Settings
{
    internal static class AppConfigIni
    {
        /// <summary>
        /// Every value is text, so flags such as CheckSubscription and SetSourcesTogether must be
        /// parsed from "true", and the leading and trailing newlines mean a parser must skip empty
        /// lines.
        /// </summary>
        public const string Release = "\nDataDir = data\nApiUrl = https://api.platform.example\nApiGatewayUrl = https://gateway.product.example\nFeatureFlagUrl = https://functions.platform.example/feature-flag\nTranslationDataUrl = https://functions.platform.example/ar-translations\nMyWeb = https://my.product.example\nCdnUrl = https://cdn.platform.example\nCheckSubscription = true\nBacktraceToken = <BACKTRACE_TOKEN>\nBacktraceTokenDev = <BACKTRACE_TOKEN_DEV>\nSetSourcesTogether = true\nGaUrl = https://www.google-analytics.com/mp/collect?measurement_id=<GA_MEASUREMENT_ID>&api_secret=<GA_API_SECRET>\n";

        /// <summary>
        /// Has a blank line between the updater keys and the remaining keys.
        /// </summary>
        public const string ReleasePlatform = "\nUpdaterUrl = https://cdn.platform.example/update/ar_mac_update.txt\nUpdaterInstallerFileName = SydenorInstaller.dmg\n\nFirebaseApiKey = <FIREBASE_API_KEY>\nFirebaseAppId = <FIREBASE_APP_ID>\nFirebaseProjectId = <FIREBASE_PROJECT_ID>\n";

        public const string MonitoringApp = null;

        public const string MpTestApp = null;

        public const string Debug = null;

        public const string DebugPlatform = "";

        public const string MonitoringAppDebug = null;

        public const string MpTestAppDebug = null;
    }
}
