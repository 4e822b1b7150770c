/*
 * Mapbox tile cache on disk: each tile is one file at CachePath/<last segment of the map id>/<tile
 * id text>, and whether that file exists is the only index. Add keeps an existing file unless told
 * to replace it, Get returns null when the file is absent, and Clear deletes either the whole root
 * or one map's folder.
 */
using System.IO;
using Mapbox.Map;
using Mapbox.Platform.Cache;

namespace PeldaRia.Map
{
    public class MapboxLocalStorage : ICache
    {
        public uint MaxCacheSize { get; private set; }

        public string CachePath { get; private set; }

        public MapboxLocalStorage(string cachePath, int routeId, uint maxTileCount = 0)
        {
            CachePath = cachePath;
            // A count of 0 means no limit and is stored as uint.MaxValue.
            MaxCacheSize = maxTileCount != 0 ? maxTileCount : uint.MaxValue;
        }

        public void Add(string mapId, CanonicalTileId tileId, CacheItem item, bool replaceIfExists)
        {
            if (Contains(mapId, tileId) && !replaceIfExists)
                return;

            string path = GetTilePath(mapId, tileId);

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, item.Data);
        }
        public void Clear()
        {
            if (Directory.Exists(CachePath))
                Directory.Delete(CachePath, true);
        }

        public void Clear(string mapId)
        {
            var path = GetMapPath(mapId);
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }

        public CacheItem Get(string mapId, CanonicalTileId tileId)
        {
            string path = GetTilePath(mapId, tileId);

            if (!Contains(mapId, tileId))
                return null;

            var item = new CacheItem { Data = File.ReadAllBytes(path) };
            return item;
        }

        public void ReInit ()
        {

        }

        public bool Contains(string mapId, CanonicalTileId tileId)
            => File.Exists(GetTilePath(mapId, tileId));

        /// <summary>
        /// Path.GetFileName keeps only the text after the last separator, so an id such as a/b/c
        /// maps to the folder c.
        /// </summary>
        private string GetMapPath(string mapId)
            => $"{CachePath}/{Path.GetFileName(mapId)}";

        private string GetTilePath(string mapId, CanonicalTileId tileId)
            => $"{GetMapPath(mapId)}/{tileId}";
    }
}
