/*
 * Gathers analytics settings once, at construction. The client id comes from the platform's device
 * id, the app type from Unity's runtime platform, and the endpoint from AppConfig.GaUrl.
 * ForceNiceJson reads AppConfig again on every access.
 */
using System;
using JetBrains.Annotations;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Settings;
using UnityEngine;

namespace Sydenor.Backend.Analytics.GoogleAnalytic {
    [UsedImplicitly]
    public class GaConfiguration {
        public Uri GaUri { get; }
        public string ClientId { get; }
        public GaAppType AppType { get; }
        public bool ForceNiceJson => AppConfig.StorageNiceJson;
        
        public GaConfiguration(PlatformMethods platformMethods) {
            ClientId = platformMethods.DeviceId();
            AppType = GaAppTypeExtension.FromRuntimePlatform(Application.platform);
            GaUri = new Uri(AppConfig.GaUrl);
        }
    }
}
