/*
 * Builds the application settings in one static pass: Load parses INI sections chosen by the debug
 * flag and the app variant, reads the subscription flag, then parses the optional override file
 * from the application data directory and copies each setting into a static property with typed
 * fallbacks. Properties keep their last loaded values until Load runs again, while the network
 * checking values are read from the reader on each call. Missing or empty keys fall back to a
 * default, and a malformed boolean or integer falls back silently, while a malformed URL throws.
 */
using System;
using System.Globalization;
using System.IO;
using PeldaRia;
using PeldaRia.UI;

namespace Sydenor.Backend.Settings
{
    /// <summary>
    /// Application configuration: the build's INI text (<see cref="AppConfigIni"/>) overridden by an optional
    /// <c>config.ini</c> in <see cref="BuildConfig.ApplicationDataPath"/>.
    /// </summary>
    public static class AppConfig
    {
        /// <summary>
        /// Name of the local override file, joined to the application data path in Load.
        /// </summary>
        private const string OverrideFileName = "config.ini";

        /// <summary>
        /// Single shared reader; Load fills it and every getter and network checking method reads
        /// from it, so those methods see whatever the latest Load parsed.
        /// </summary>
        private static readonly ConfigReader reader = new ConfigReader();

        #region Servers

        public static Uri ApiUrl { get; private set; }

        public static Uri ApiGatewayUrl { get; private set; }

        public static Uri FeatureFlagUrl { get; private set; }

        public static Uri TranslationDataUrl { get; private set; }

        public static string MyWeb { get; private set; }

        public static string CdnUrl { get; private set; }

        public static string GaUrl { get; private set; }

        public static string UpdaterUrl { get; private set; }

        public static string UpdaterInstallerFileName { get; private set; }

        /// <summary>
        /// NTP server used to synchronize time for events and online races.
        /// </summary>
        public static string NtpServer { get; private set; }

        #endregion

        #region Services

        public static string BacktraceToken { get; private set; }

        public static string FirebaseApiKey { get; private set; }

        public static string FirebaseAppId { get; private set; }

        public static string FirebaseProjectId { get; private set; }

        public static string BrazeApiKey { get; private set; }

        public static string BrazeSdkEndpoint { get; private set; }

        #endregion

        #region Application

        /// <summary>
        /// Full path of the directory with the application data.
        /// </summary>
        public static string DataDir { get; private set; }

        public static bool CheckSubscription { get; private set; }

        public static string SystemLang { get; private set; }

        public static PlatformType? EditorPlatformType { get; private set; }

        /// <summary>
        /// True on tvOS builds, or in the editor when EditorPlatformType parsed as TvOS; an unset
        /// EditorPlatformType gives false in the editor.
        /// </summary>
        public static bool TvOsOrEditorTvOs => BuildConfig.IsTvOs || (BuildConfig.IsEditor && EditorPlatformType == PlatformType.TvOS);

        public static bool AlwaysRefreshFromApi { get; private set; }

        public static bool ShowDebugBar { get; private set; }

        public static bool StorageNiceJson { get; private set; }

        public static string FakeVersionUpdate { get; private set; }

        #endregion

        #region Devices

        public static bool DisableAntAdapter { get; private set; }

        public static bool DisableBleAdapter { get; private set; }

        public static bool DisableTgAdapter { get; private set; }

        public static bool UseStubTgAdapter { get; private set; }

        public static bool UseTgSimulatorRun { get; private set; }

        public static string BleBikeCadencePriorities { get; private set; }

        public static string BleBikeControllablePriorities { get; private set; }

        public static string BleBikePowerPriorities { get; private set; }

        public static string BleBikeSpeedPriorities { get; private set; }

        public static string BleHeartRatePriorities { get; private set; }

        public static string BleRunCadencePriorities { get; private set; }

        public static string BleRunControllablePriorities { get; private set; }

        public static string BleRunPowerPriorities { get; private set; }

        public static string BleRunSpeedPriorities { get; private set; }

        #endregion

        #region Debug logging

        public static bool DebugAnyDeviceAdapter { get; private set; }

        public static bool DebugDeviceAdapter { get; private set; }

        public static bool DebugAntAdapter { get; private set; }

        public static bool DebugBleAdapter { get; private set; }

        public static bool DebugTgAdapter { get; private set; }

        public static bool DebugBleDevice { get; private set; }

        public static bool DebugBleHwInterface { get; private set; }

        public static bool DebugBleService { get; private set; }

        public static bool DebugBleCpService { get; private set; }

        public static bool DebugBleCscService { get; private set; }

        public static bool DebugBleFtms { get; private set; }

        public static bool DebugBleTacx { get; private set; }

        public static bool DebugBleWattbike { get; private set; }

        public static bool DebugBleAllaria { get; private set; }

        public static bool DebugWebRequestManagerOperations { get; private set; }

        public static bool DebugNetworkController { get; private set; }

        public static bool DebugNetworkChecking { get; private set; }

        #endregion

        #region Network checking

        /// <summary>
        /// Not cached by Load: each call reads the key again and returns the caller's default when
        /// it is missing or not an integer.
        /// </summary>
        public static int NumberOfApiCheckingAttempts(int def) => GetInt(nameof(NumberOfApiCheckingAttempts), def);

        public static int ApiCheckingInterval(int def) => GetInt(nameof(ApiCheckingInterval), def);

        public static int NetworkReachabilityCheckingInterval(int def) => GetInt(nameof(NetworkReachabilityCheckingInterval), def);

        public static int PingCheckingInterval(int def) => GetInt(nameof(PingCheckingInterval), def);

        public static int NumberOfPingAttempts(int def) => GetInt(nameof(NumberOfPingAttempts), def);

        #endregion

        /// <summary>
        /// Can run again: it clears the reader, parses the sources anew and reassigns every
        /// property below.
        /// </summary>
        public static void Load()
        {
            reader.Clear();

            // Debug and release builds each take a base section and a platform section; the
            // MonitoringApp and MpTestApp sections are added on top when their flags are set, both
            // of them if both flags are.
            if (BuildConfig.IsDebug)
            {
                reader.ParseString(AppConfigIni.Debug, nameof(AppConfigIni.Debug));
                reader.ParseString(AppConfigIni.DebugPlatform, nameof(AppConfigIni.DebugPlatform));
                if (BuildConfig.IsMonitoringApp)
                    reader.ParseString(AppConfigIni.MonitoringAppDebug, nameof(AppConfigIni.MonitoringAppDebug));
                if (BuildConfig.IsMpTestApp)
                    reader.ParseString(AppConfigIni.MpTestAppDebug, nameof(AppConfigIni.MpTestAppDebug));
            }
            else
            {
                reader.ParseString(AppConfigIni.Release, nameof(AppConfigIni.Release));
                reader.ParseString(AppConfigIni.ReleasePlatform, nameof(AppConfigIni.ReleasePlatform));
                if (BuildConfig.IsMonitoringApp)
                    reader.ParseString(AppConfigIni.MonitoringApp, nameof(AppConfigIni.MonitoringApp));
                if (BuildConfig.IsMpTestApp)
                    reader.ParseString(AppConfigIni.MpTestApp, nameof(AppConfigIni.MpTestApp));
            }

            // The subscription check belongs to the build: the local override file does not change it.
            CheckSubscription = GetBool(nameof(CheckSubscription), true);

            // All reads below happen after this file is parsed, so each of them can take its value
            // from it.
            reader.ParseFile(Path.Combine(BuildConfig.ApplicationDataPath, OverrideFileName));

            // A missing or empty URL key gives null, but a value that is not an absolute URI
            // throws here and ends Load, leaving every later property with its previous value.
            ApiUrl = GetUri(nameof(ApiUrl));
            ApiGatewayUrl = GetUri(nameof(ApiGatewayUrl));
            FeatureFlagUrl = GetUri(nameof(FeatureFlagUrl));
            TranslationDataUrl = GetUri(nameof(TranslationDataUrl));
            MyWeb = GetString(nameof(MyWeb));
            CdnUrl = GetString(nameof(CdnUrl));
            GaUrl = GetString(nameof(GaUrl));
            UpdaterUrl = GetString(nameof(UpdaterUrl));
            UpdaterInstallerFileName = GetString(nameof(UpdaterInstallerFileName));
            // The only server setting with a built-in fallback host; an empty value in the INI
            // text also selects it.
            NtpServer = GetString(nameof(NtpServer), "time.google.com");

            BacktraceToken = GetString(nameof(BacktraceToken));
            FirebaseApiKey = GetString(nameof(FirebaseApiKey));
            FirebaseAppId = GetString(nameof(FirebaseAppId));
            FirebaseProjectId = GetString(nameof(FirebaseProjectId));
            BrazeApiKey = GetString(nameof(BrazeApiKey));
            BrazeSdkEndpoint = GetString(nameof(BrazeSdkEndpoint));

            // The configured name is combined with the application data path, defaulting to
            // "data"; a rooted value replaces that path entirely, as Path.Combine keeps the second
            // path when it is rooted.
            DataDir = Path.Combine(BuildConfig.ApplicationDataPath, GetString(nameof(DataDir), "data"));
            SystemLang = GetString(nameof(SystemLang));
            // A missing key or an unrecognized name leaves this null, which TvOsOrEditorTvOs
            // treats as not tvOS.
            EditorPlatformType = GetEnum<PlatformType>(nameof(EditorPlatformType));
            AlwaysRefreshFromApi = GetBool(nameof(AlwaysRefreshFromApi));
            ShowDebugBar = GetBool(nameof(ShowDebugBar));
            StorageNiceJson = GetBool(nameof(StorageNiceJson));
            FakeVersionUpdate = GetString(nameof(FakeVersionUpdate));

            DisableAntAdapter = GetBool(nameof(DisableAntAdapter));
            DisableBleAdapter = GetBool(nameof(DisableBleAdapter));
            DisableTgAdapter = GetBool(nameof(DisableTgAdapter));
            UseStubTgAdapter = GetBool(nameof(UseStubTgAdapter));
            UseTgSimulatorRun = GetBool(nameof(UseTgSimulatorRun));
            BleBikeCadencePriorities = GetString(nameof(BleBikeCadencePriorities));
            BleBikeControllablePriorities = GetString(nameof(BleBikeControllablePriorities));
            BleBikePowerPriorities = GetString(nameof(BleBikePowerPriorities));
            BleBikeSpeedPriorities = GetString(nameof(BleBikeSpeedPriorities));
            BleHeartRatePriorities = GetString(nameof(BleHeartRatePriorities));
            BleRunCadencePriorities = GetString(nameof(BleRunCadencePriorities));
            BleRunControllablePriorities = GetString(nameof(BleRunControllablePriorities));
            BleRunPowerPriorities = GetString(nameof(BleRunPowerPriorities));
            BleRunSpeedPriorities = GetString(nameof(BleRunSpeedPriorities));

            DebugAnyDeviceAdapter = GetBool(nameof(DebugAnyDeviceAdapter));
            DebugDeviceAdapter = GetBool(nameof(DebugDeviceAdapter));
            DebugAntAdapter = GetBool(nameof(DebugAntAdapter));
            DebugBleAdapter = GetBool(nameof(DebugBleAdapter));
            DebugTgAdapter = GetBool(nameof(DebugTgAdapter));
            DebugBleDevice = GetBool(nameof(DebugBleDevice));
            DebugBleHwInterface = GetBool(nameof(DebugBleHwInterface));
            DebugBleService = GetBool(nameof(DebugBleService));
            DebugBleCpService = GetBool(nameof(DebugBleCpService));
            DebugBleCscService = GetBool(nameof(DebugBleCscService));
            DebugBleFtms = GetBool(nameof(DebugBleFtms));
            DebugBleTacx = GetBool(nameof(DebugBleTacx));
            DebugBleWattbike = GetBool(nameof(DebugBleWattbike));
            DebugBleAllaria = GetBool(nameof(DebugBleAllaria));
            DebugWebRequestManagerOperations = GetBool(nameof(DebugWebRequestManagerOperations));
            DebugNetworkController = GetBool(nameof(DebugNetworkController));
            DebugNetworkChecking = GetBool(nameof(DebugNetworkChecking));
        }

        private static string GetString(string key, string def = null)
        {
            string value = reader.GetValue(key);
            // An empty value counts as missing, so a line such as "Key=" yields the default rather
            // than an empty string.
            return string.IsNullOrEmpty(value) ? def : value;
        }

        private static bool GetBool(string key, bool def = false)
        {
            // bool.TryParse accepts only "true" or "false" in any case, with surrounding
            // whitespace; "1" or "yes" gives the default, as does a missing key.
            return bool.TryParse(reader.GetValue(key), out bool value) ? value : def;
        }

        private static int GetInt(string key, int def)
        {
            // Parsed with the invariant culture, allowing a sign and surrounding whitespace but no
            // group separators: " -5 " gives -5, while "1,000" gives the default.
            return int.TryParse(reader.GetValue(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : def;
        }

        private static Uri GetUri(string key)
        {
            string value = GetString(key);
            // Uri(string) throws UriFormatException for a relative or malformed value, such as
            // "api/v1"; nothing here catches it.
            return value == null ? null : new Uri(value);
        }

        private static T? GetEnum<T>(string key) where T : struct
        {
            // Passing ignoreCase lets "tvos" match TvOS; a null or unrecognized string makes
            // TryParse fail and the result null, while a numeric string parses even when no member
            // has that number.
            return Enum.TryParse(GetString(key), true, out T value) ? value : (T?)null;
        }
    }
}
