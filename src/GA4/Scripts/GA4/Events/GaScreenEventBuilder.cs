/*
 * Builds screen_view_event with a screen name. The event and parameter names are public constants,
 * so other code can read them.
 */
namespace Sydenor.Backend.Analytics.GoogleAnalytic {
    public class GaScreenEventBuilder : GaEventBuilder {
        public const string ScreenHitEventName = "screen_view_event";
        public const string ScreenHitScreenNameParam = "screen_name";

        public GaScreenEventBuilder() : base(ScreenHitEventName) { }
        
        public GaScreenEventBuilder SetScreenName(string name) {
            return (GaScreenEventBuilder)SetEventParam(ScreenHitScreenNameParam, name);
        }
    }
}
