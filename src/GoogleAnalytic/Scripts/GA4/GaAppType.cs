/*
 * Names the platform the app runs on; Unknown is the default value.
 */
namespace Sydenor.Backend.Analytics.GoogleAnalytic {
    public enum GaAppType {
        Unknown,
        Desktop,
        OSX,
        Android,
        iOS,
        tvOS,
    }
}
