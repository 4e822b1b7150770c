// Stand-in for Mapbox's map component (AbstractMap) with its layers, tile provider and visualizer. It keeps the options it
// is given, places the map on the Web Mercator plane around its center, and makes one tile object per tile the provider
// asks for. Tile data comes only from the registered caches (no network): a tile's raster or height data settles one
// frame after the tile is made, Loaded if a cache holds it, Error otherwise. No terrain is decoded: elevations are 0; a
// tile with colliders on has a flat MeshCollider of its size.
using System;
using System.Collections.Generic;
using System.Linq;
using Mapbox.Map;
using Mapbox.Unity.Map.TileProviders;
using Mapbox.Unity.MeshGeneration;
using Mapbox.Unity.MeshGeneration.Data;
using Mapbox.Unity.MeshGeneration.Enums;
using Mapbox.Unity.Utilities;
using Mapbox.Utils;
using UnityEngine;

namespace Mapbox.Unity.Map
{
    public enum MapExtentType { CameraBounds, RangeAroundCenter, RangeAroundTransform, Custom }
    public enum MapPlacementType { AtTileCenter, AtLocationCenter }
    public enum ElevationLayerType { FlatTerrain, LowPolygonTerrain, TerrainWithElevation, GlobeTerrain }

    public interface ITileProviderOptions
    {
    }

    [Serializable]
    public abstract class ExtentOptions : ITileProviderOptions
    {
        public abstract void SetOptions(ExtentOptions extentOptions);
    }

    public class ImageryLayer
    {
        public string LayerSource { get; private set; } = "mapbox://styles/mapbox/streets-v10";
        public bool Retina { get; private set; }
        public bool Compression { get; private set; }
        public bool MipMap { get; private set; }

        public void SetLayerSource(string imageSource) => LayerSource = imageSource;
        public void UseRetina(bool useRetina) => Retina = useRetina;
        public void UseCompression(bool useCompression) => Compression = useCompression;
        public void UseMipMap(bool useMipMap) => MipMap = useMipMap;
    }

    public class TerrainLayer
    {
        public string LayerSource { get; private set; } = "mapbox.terrain-rgb";
        public bool Collider { get; private set; }
        public ElevationLayerType ElevationType { get; private set; } = ElevationLayerType.FlatTerrain;

        public void EnableCollider(bool enable) => Collider = enable;
        public void SetLayerSource(string source) => LayerSource = source;
        public void SetElevationType(ElevationLayerType type) => ElevationType = type;
    }

    public class AbstractMap : MonoBehaviour
    {
        const float UnityTileSize = 100f;

        Material tileMaterial;
        MapExtentType extentType = MapExtentType.CameraBounds;
        MapPlacementType placementType = MapPlacementType.AtLocationCenter;
        bool snapMapToZero;

        public bool InitializeOnStart { get; set; } = true;
        public AbstractTileProvider TileProvider { get; set; }
        public ImageryLayer ImageLayer { get; } = new ImageryLayer();
        public TerrainLayer Terrain { get; } = new TerrainLayer();
        public AbstractMapVisualizer MapVisualizer { get; } = new AbstractMapVisualizer();
        public Vector2d CenterLatitudeLongitude { get; private set; }
        public Vector2d CenterMercator { get; private set; }
        public float WorldRelativeScale { get; private set; } = 1f;
        public float Zoom { get; private set; }
        public int AbsoluteZoom => (int)Math.Floor(Zoom);

        public void SetTileMaterial(Material material) => tileMaterial = material;
        public void SetZoom(float zoom) => Zoom = zoom;
        public void SetPlacementType(MapPlacementType placement) => placementType = placement;
        public void SnapMapToZero(bool snap) => snapMapToZero = snap;

        /// <summary>
        /// Records the extent type and hands any non-null options to the current provider; nothing
        /// else in this stub reads the type. In the Mapbox SDK, SetExtent also picks and attaches
        /// the tile provider that matches the extent type. Here the provider stays whichever one
        /// was set or found on the object.
        /// </summary>
        public void SetExtent(MapExtentType extent, ExtentOptions extentOptions = null)
        {
            extentType = extent;
            if (extentOptions != null) TileProvider?.SetOptions(extentOptions);
        }

        void Start()
        {
            if (InitializeOnStart) Initialize(CenterLatitudeLongitude, AbsoluteZoom);
        }

        public void Initialize(Vector2d latLon, int zoom)
        {
            CenterLatitudeLongitude = latLon;
            Zoom = zoom;
            WorldRelativeScale = (float)(UnityTileSize / Conversions.TileSizeMeters(AbsoluteZoom));
            if (placementType == MapPlacementType.AtTileCenter)
            {
                var tile = Conversions.LatitudeLongitudeToTileId(latLon.x, latLon.y, AbsoluteZoom);
                CenterMercator = Conversions.LatLonToMeters(Conversions.TileIdToCenterLatitudeLongitude(tile.X, tile.Y, tile.Z));
            }
            else CenterMercator = Conversions.LatLonToMeters(latLon);

            if (TileProvider == null) TileProvider = GetComponent<AbstractTileProvider>();
            if (TileProvider == null) return;
            TileProvider.ExtentChanged -= OnExtentChanged;
            TileProvider.ExtentChanged += OnExtentChanged;
            TileProvider.Initialize(this);
            TileProvider.UpdateTileExtent();
        }

        void OnExtentChanged(ExtentArgs args)
        {
            var wanted = args?.activeTiles ?? new HashSet<UnwrappedTileId>();
            foreach (var id in MapVisualizer.ActiveTiles.Keys.Where(id => !wanted.Contains(id)).ToList())
            {
                if (!TileProvider.Cleanup(id)) continue;
                var old = MapVisualizer.ActiveTiles[id];
                MapVisualizer.ActiveTiles.Remove(id);
                if (old) Destroy(old.gameObject);
            }
            foreach (var id in wanted.Where(id => !MapVisualizer.ActiveTiles.ContainsKey(id)).ToList())
                MapVisualizer.ActiveTiles[id] = MakeTile(id);
        }

        UnityTile MakeTile(UnwrappedTileId id)
        {
            var go = new GameObject(id.ToString()) { layer = gameObject.layer };
            go.transform.SetParent(transform, false);
            var center = Conversions.LatLonToMeters(Conversions.TileIdToCenterLatitudeLongitude(id.X, id.Y, id.Z));
            go.transform.localPosition = ((center - CenterMercator) * WorldRelativeScale).ToVector3xz();
            var tile = go.AddComponent<UnityTile>();
            tile.UnwrappedTileId = id;
            tile.Material = tileMaterial;
            tile.RasterDataState = string.IsNullOrEmpty(ImageLayer.LayerSource) ? TilePropertyState.None : TilePropertyState.Loading;
            tile.HeightDataState = Terrain.ElevationType == ElevationLayerType.FlatTerrain ? TilePropertyState.None : TilePropertyState.Loading;
            if (Terrain.Collider) go.AddComponent<MeshCollider>().sharedMesh = FlatTileMesh();
            return tile;
        }

        // A tile's ground: a flat square of the tile's size around its centre (elevations are 0).
        static Mesh FlatTileMesh()
        {
            const float h = UnityTileSize / 2;
            var mesh = new Mesh { vertices = new[] { new Vector3(-h, 0, -h), new Vector3(h, 0, -h), new Vector3(-h, 0, h), new Vector3(h, 0, h) }, triangles = new[] { 0, 2, 1, 1, 2, 3 } };
            mesh.RecalculateBounds();
            return mesh;
        }

        void Update()
        {
            var source = MapboxAccess.Instance.FileSource;
            foreach (var tile in MapVisualizer.ActiveTiles.Values.ToList())
            {
                if (tile.RasterDataState == TilePropertyState.Loading)
                    tile.RasterDataState = source.Get(ImageLayer.LayerSource, tile.CanonicalTileId) != null ? TilePropertyState.Loaded : TilePropertyState.Error;
                if (tile.HeightDataState == TilePropertyState.Loading)
                    tile.HeightDataState = source.Get(Terrain.LayerSource, tile.CanonicalTileId) != null ? TilePropertyState.Loaded : TilePropertyState.Error;
            }
        }

        void OnDestroy()
        {
            if (TileProvider != null) TileProvider.ExtentChanged -= OnExtentChanged;
        }

        // Terrain is not decoded: the ground is at 0.
        public float QueryElevationInMetersAt(Vector2d latlong) => 0f;
        public float QueryElevationInUnityUnitsAt(Vector2d latlong) => QueryElevationInMetersAt(latlong) * WorldRelativeScale;
    }
}

namespace Mapbox.Unity.Map.TileProviders
{
    public class ExtentArgs : EventArgs
    {
        public HashSet<UnwrappedTileId> activeTiles;
    }

    // The map's tile provider: says which tiles the map should show (its current extent).
    public abstract class AbstractTileProvider : MonoBehaviour
    {
        protected AbstractMap _map;
        protected ExtentArgs _currentExtent = new ExtentArgs();
        protected ITileProviderOptions _options;

        public event Action<ExtentArgs> ExtentChanged;

        public ITileProviderOptions Options => _options;

        public virtual void Initialize(AbstractMap map)
        {
            _map = map;
            OnInitialized();
        }

        public virtual void OnExtentChanged() => ExtentChanged?.Invoke(_currentExtent);
        public virtual void SetOptions(ITileProviderOptions options) => _options = options;

        public abstract void OnInitialized();
        public abstract void UpdateTileExtent();
        public abstract bool Cleanup(UnwrappedTileId tile);
    }
}

namespace Mapbox.Unity.MeshGeneration
{
    public class AbstractMapVisualizer
    {
        public Dictionary<UnwrappedTileId, UnityTile> ActiveTiles { get; } = new Dictionary<UnwrappedTileId, UnityTile>();
    }
}

namespace Mapbox.Unity.MeshGeneration.Data
{
    public class UnityTile : MonoBehaviour
    {
        public UnwrappedTileId UnwrappedTileId { get; internal set; }
        public CanonicalTileId CanonicalTileId => UnwrappedTileId.Canonical;
        public Material Material { get; internal set; }
        public TilePropertyState RasterDataState { get; internal set; }
        public TilePropertyState HeightDataState { get; internal set; }
    }
}

namespace Mapbox.Unity.MeshGeneration.Enums
{
    public enum TilePropertyState { None, Loading, Loaded, Error, Cancelled, Unregistered }
}
