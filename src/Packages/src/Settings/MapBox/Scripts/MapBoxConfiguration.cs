/*
 * Holds the map configuration as one JSON string: access token, memory and file cache sizes,
 * default timeout and auto-refresh flag.
 */
namespace Sydenor.Backend.Settings
{
    public static class MapBoxConfiguration
    {
        public static readonly string Config = "{\"AccessToken\":\"YOUR_MAPBOX_ACCESS_TOKEN\",\"MemoryCacheSize\":0,\"FileCacheSize\":0,\"DefaultTimeout\":30,\"AutoRefreshCache\":false}";
    }
}
