/*
 * Builds panorama_used_event with a route id, the allow-panorama setting and a use mode. Each
 * setter returns the builder so calls can chain, as LogPanoramaUsed does.
 */
namespace Sydenor.Backend.Analytics.GoogleAnalytic
{
    public class GaPanoramaUsedEventBuilder : GaEventBuilder
    {
        private const string PanoramaUsedEventName = "panorama_used_event";
        private const string PanoramaUsedRouteID = "panorama_used_route_id";
        private const string PanoramaUsedSetting = "panorama_used_setting";
        private const string PanoramaUsedMode = "panorama_used_mode";
        
        public GaPanoramaUsedEventBuilder() : base(PanoramaUsedEventName) { }

        public GaPanoramaUsedEventBuilder SetRouteID(int routeId) {
            return (GaPanoramaUsedEventBuilder)SetEventParam(PanoramaUsedRouteID, routeId);
        }

        /// <summary>
        /// Stored as a raw bool under the setting parameter, not converted to text.
        /// </summary>
        public GaPanoramaUsedEventBuilder SetAllowPanorama(bool allowPanorama) {
            return (GaPanoramaUsedEventBuilder)SetEventParam(PanoramaUsedSetting, allowPanorama);
        }

        /// <summary>
        /// The mode is sent as its lower-cased name, "training" or "spectator".
        /// </summary>
        public GaPanoramaUsedEventBuilder SetMode(GaPanoramaUseMode gaPanoramaUseMode) {
            return (GaPanoramaUsedEventBuilder)SetEventParam(PanoramaUsedMode, gaPanoramaUseMode.ToString().ToLower());
        }

        public enum GaPanoramaUseMode { Training, Spectator }
    }
}
