/*
 * Maps feature flag names from the backend to FeatureFlag values; any unlisted or null name
 * becomes FeatureFlag.Unknown.
 */
namespace Sydenor.Backend.Feature {
    public static class FeatureFlagHelper {
        public static FeatureFlag ParseFlag(string strFlag) {
            switch (strFlag)
            {
                case "sydenorVideoPlayer": return FeatureFlag.SydenorVideoPlayer;
                case "loginWithEmailOnly": return FeatureFlag.LoginWithEmailOnly;
                default: return FeatureFlag.Unknown;
            }
        }
    }
}
