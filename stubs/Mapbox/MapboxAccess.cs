// Stand-in for Mapbox's MapboxAccess and its tile cache plumbing (ICache, CacheItem and the caching file source).
// Nothing is fetched over the network: a tile is there only if one of the registered caches holds it.
using System.Collections.Generic;
using Mapbox.Map;
using Mapbox.Platform.Cache;

namespace Mapbox.Platform.Cache
{
    public class CacheItem
    {
        public byte[] Data;
    }

    public interface ICache
    {
        uint MaxCacheSize { get; }
        void Add(string mapId, CanonicalTileId tileId, CacheItem item, bool replaceIfExists);
        CacheItem Get(string mapId, CanonicalTileId tileId);
        void Clear();
        void Clear(string mapId);
        void ReInit();
    }

    // The file source the map's tiles are read through: the registered caches, asked in turn.
    public class CachingWebFileSource
    {
        readonly List<ICache> caches = new List<ICache>();

        public void AddCache(ICache cache)
        {
            if (cache == null) return;
            lock (caches) if (!caches.Contains(cache)) caches.Add(cache);
        }

        public void RemoveCache(ICache cache)
        {
            if (cache == null) return;
            lock (caches) caches.Remove(cache);
        }

        internal CacheItem Get(string mapId, CanonicalTileId tileId)
        {
            ICache[] snapshot;
            lock (caches) snapshot = caches.ToArray();
            foreach (var cache in snapshot)
            {
                var item = cache.Get(mapId, tileId);
                if (item?.Data != null && item.Data.Length > 0) return item;
            }
            return null;
        }
    }
}

namespace Mapbox.Unity
{
    public class MapboxAccess
    {
        static MapboxAccess instance;

        // The access token and cache settings, as JSON; kept only (no request is ever made with them).
        public static string ConfigurationJSON { get; set; }

        public static MapboxAccess Instance => instance ??= new MapboxAccess();

        public CachingWebFileSource FileSource { get; } = new CachingWebFileSource();
    }
}
