/*
 * Wraps a Mapbox AbstractMap whose tiles follow a trajectory, either along its line or over its
 * bounding box, and converts between geographic and Unity world coordinates with terrain height.
 * Create builds the GameObject with the map, the tile provider and this component. Initialize must
 * then run once to pick a zoom, register a file cache and start the map at the first trajectory
 * point. Update polls the tracked tiles until their raster and height data have finished, and
 * ChangeTrajectory swaps the route and restarts that polling.
 */
using Mapbox.Map;
using Mapbox.Unity;
using Mapbox.Unity.Map;
using Mapbox.Unity.MeshGeneration.Enums;
using Mapbox.Unity.Utilities;
using Mapbox.Utils;
using PeldaRia.AR;
using PeldaRia.GeoMaths;
using PeldaRia.Trajectories;
using PeldaRia.UI.Controller;
using System;
using System.Collections.Generic;
using UnityEngine;

using SydenorLogger = PeldaRia.Logging.SydenorLogger;

namespace PeldaRia.Map
{
    public class MapControl : MonoBehaviourWithLog, IElevationProvider
    {
        private const int EarthRadius = 6378137;
        /// <summary>
        /// Half the Web Mercator circumference, about 20037508 metres; mercator coordinates range
        /// over plus and minus this value.
        /// </summary>
        private const double OriginShift = 2 * Math.PI * EarthRadius / 2.0;
        public const int ZoomDetail = 17;
        public const byte MapLayer = 8;

        public const int ZoomAuto = -1;

        public const string ImageLayerSourceOutdoors = "mapbox://styles/mapbox/outdoors-v10";
        public const string ImageLayerSourceSatelite = "mapbox://styles/mapbox/satellite-streets-v10";
        public const string TerrainLayerSource = "mapbox.terrain-rgb";

        private const float TrajectoryOffset = 0.5f;

        private TrajectoryTileProvider tileProvider;
        private AbstractMap abstractMap;

        public MapboxLocalStorage Cache { get; private set; }

        public int TileCount => trajectoryTileIds?.Count ?? 0;

        public bool Initialized { get; private set; }

        public bool TilesLoaded { get; private set; }
        public bool ElevationError { get; private set; }

        /// <summary>
        /// Tiles whose loading Update watches, computed from the trajectory, mode and dilation at
        /// ZoomLevel.
        /// </summary>
        private HashSet<UnwrappedTileId> trajectoryTileIds;

        public ITrajectory Trajectory { get; private set; }

        public bool NeedsUpdateTrajectory { get; private set; }

        public MapMode Mode { get; private set; }

        public int ZoomLevel { get; private set; }

        /// <summary>
        /// Shrinks distances drawn at coarser zooms: zoom 17 or 18 gives 1, and zoom 12 gives (18 -
        /// 12) / 2 = 3.
        /// </summary>
        public float GetZoomCoeficient() => Mathf.Max(1, (18 - ZoomLevel) / 2.0f);

        public int Dilation
        {
            get { return ((TrajectoryTileProviderOptions)tileProvider.Options).dilation; }
            set
            {
                // Keeps the current trajectory and mode, swaps in the new dilation, then
                // recomputes the provider's extent.
                var options = new TrajectoryTileProviderOptions
                {
                    trajectory = Trajectory,
                    mode = Mode,
                    dilation = value,
                };

                tileProvider.SetOptions(options);
                tileProvider.UpdateTileExtent();
            }
        }

        public void ChangeTrajectory(ITrajectory trajectory)
        {
            Trajectory = trajectory;

            // Dilation is read from the provider before the new options replace it, so the current
            // value carries over.
            var options = new TrajectoryTileProviderOptions
            {
                trajectory = Trajectory,
                mode = Mode,
                dilation = Dilation,
            };

            tileProvider.SetOptions(options);
            tileProvider.UpdateTileExtent();

            if (Mode == MapMode.Trajectory)
                trajectoryTileIds = TrajectoryTileProvider.GetLineTileIds(Trajectory, ZoomLevel, options.dilation);
            else
                trajectoryTileIds = TrajectoryTileProvider.GetBoundingBoxTileIds(Trajectory, ZoomLevel, options.dilation);
            // Resetting TilesLoaded makes Update poll the new tile set until it finishes.
            TilesLoaded = false;

            NeedsUpdateTrajectory = true;
        }

        public static MapControl Create()
        {
            var go = new GameObject("Map") { layer = MapLayer };
            var abstractMap = go.AddComponent<AbstractMap>();
            // Stops the map from starting on its own, so Initialize can hand it the provider, zoom
            // and layers first.
            abstractMap.InitializeOnStart = false;           
            abstractMap.SetTileMaterial(new Material(Shader.Find("Unlit/Texture")));

            go.AddComponent<TrajectoryTileProvider>();
            return go.AddComponent<MapControl>();
        }

        public void Initialize(TrajectoryTileProviderOptions options, int zoom = ZoomAuto)
        {
            if (Initialized)
                return;

            Trajectory = options.trajectory;
            Mode = options.mode;

            if (zoom == ZoomAuto)
                zoom = GetZoom(Trajectory, Mode);

            ZoomLevel = zoom;

            if (string.IsNullOrEmpty(options.MapStyle))
                options.MapStyle = ImageLayerSourceSatelite;

            if (Mode == MapMode.Trajectory)
                trajectoryTileIds = TrajectoryTileProvider.GetLineTileIds(Trajectory, zoom, options.dilation);
            else
                trajectoryTileIds = TrajectoryTileProvider.GetBoundingBoxTileIds(Trajectory, zoom, options.dilation);

            // The cache is registered with Mapbox's shared file source and removed again in
            // OnDestroy.
            Cache = new MapboxLocalStorage(options.CachePath, options.CacheId);
            MapboxAccess.Instance.FileSource.AddCache(Cache);

            tileProvider = GetComponent<TrajectoryTileProvider>();
            abstractMap = GetComponent<AbstractMap>();

            abstractMap.SetZoom(zoom);
            abstractMap.TileProvider = tileProvider;

            abstractMap.SetExtent(MapExtentType.Custom, null);

            abstractMap.SetPlacementType(MapPlacementType.AtLocationCenter);
         
            abstractMap.SnapMapToZero(false);
            tileProvider.SetOptions(options);
            abstractMap.ImageLayer.SetLayerSource(options.MapStyle);
            abstractMap.ImageLayer.UseRetina(false);
            abstractMap.ImageLayer.UseCompression(false);
            abstractMap.ImageLayer.UseMipMap(true);

            abstractMap.Terrain.EnableCollider(options.Colliders);
            abstractMap.Terrain.SetLayerSource(TerrainLayerSource);
            abstractMap.Terrain.SetElevationType(ElevationLayerType.TerrainWithElevation);

            // The map is centred on the first trajectory point, so the trajectory needs at least
            // one point.
            var points = Trajectory[0];
            abstractMap.Initialize(points.latLon, zoom);

            NeedsUpdateTrajectory = true;
            Initialized = true;
        }

        private void OnDestroy()
        {
            MapboxAccess.Instance.FileSource.RemoveCache(Cache);
        }

        void Update()
        {
            if (!Initialized)
                return;

            // Once TilesLoaded turns true this block is skipped until ChangeTrajectory resets it;
            // an empty tile set never counts as loaded.
            if (!TilesLoaded && TileCount > 0)
            {
                bool allTilesComplete = true;
                bool elevationError = false;

                foreach (var tile in trajectoryTileIds)
                {
                    var unityTile = abstractMap.MapVisualizer.ActiveTiles[tile];
                    unityTile.gameObject.layer = MapLayer;

                    // A tile is finished when its raster and its height data are each either
                    // Loaded or Error, so failed loads still let polling end.
                    bool tileComplete = (unityTile.RasterDataState == TilePropertyState.Loaded || unityTile.RasterDataState == TilePropertyState.Error) &&
                        (unityTile.HeightDataState == TilePropertyState.Loaded || unityTile.HeightDataState == TilePropertyState.Error);

                    allTilesComplete = allTilesComplete && tileComplete;

                    elevationError = elevationError || unityTile.HeightDataState == TilePropertyState.Error;
                }

                // ElevationError is set only once every tile has finished, so it is not reported
                // while tiles are still loading.
                TilesLoaded = allTilesComplete;

                if (TilesLoaded)
                    ElevationError = elevationError;
            }

            if (NeedsUpdateTrajectory)
                UpdateTrajectory();
        }

        public void UpdateTrajectory()
        {
            // Stays pending, and Update calls this again each frame, until every tracked tile has
            // loaded height data.
            if (!HasElevationData)
                return;

            NeedsUpdateTrajectory = false;
        }

        public bool HasElevationData
        {
            get
            {
                foreach (var tile in trajectoryTileIds)
                {
                    // A tile that is not yet active, or whose height state is anything but Loaded
                    // (Error included), gives false; an empty tile set gives true.
                    if(!abstractMap.MapVisualizer.ActiveTiles.TryGetValue(tile, out var unityTile))
                        return false;

                    if (unityTile.HeightDataState != TilePropertyState.Loaded)
                        return false;
                }

                return true;
            }
        }

        #region World and Geo Position

        /// <summary>
        /// Inverse Web Mercator: the position is unscaled and shifted by the map centre into
        /// mercator metres. x then gives longitude linearly and y gives latitude through the
        /// Mercator formula, returned as (latitude, longitude). Example: x = OriginShift / 2 gives
        /// longitude 90; y = 0 gives atan(1) = pi/4, divided by pi/360 is 90, minus 90 is latitude
        /// 0.
        /// </summary>
        static  Vector2d WorldToGeoPosition(Vector2d worldPos, Vector2d refPoint, float scale = 1f)
        {
            double x = worldPos.x / scale + refPoint.x;
            double y = worldPos.y / scale + refPoint.y;
            double lat = x * 180 / OriginShift;
            double lon = y * 180 / OriginShift;
            //Use three parts of WGS 84 system to get current latitude value:
            lon = lon * (Math.PI / 180);
            lon = Math.Pow(Math.E, lon);
            lon = Math.Atan(lon);
            lon = lon / (Math.PI / 360);
            lon = lon - 90;
            return new Vector2d(lon, lat);
        }

        /// <summary>
        /// Convert world position to geo position.
        /// </summary>
        /// <param name="pos"></param>
        /// <returns>Latitutde Longitude pair.</returns>
        public Vector2d GetLatLonFromWorld(Vector3 pos)
            => WorldToGeoPosition(new Vector2d(pos.x, pos.z), abstractMap.CenterMercator, abstractMap.WorldRelativeScale);

        public Vector3 GetWorldPositionAt(int index)
        {
            var geoPos = Trajectory.GetLatLonAt(index);
            return GetWorldPosition(geoPos);
        }

        public Vector3 GetWorldPosition(float distance)
        {
            var geoPos = Trajectory.GetLatLon(distance);
            return GetWorldPosition(geoPos);
        }

        public Vector3 GetWorldPosition(Vector2d latLon)
        {
            // The horizontal position comes from the map centre and scale, and the height is the
            // terrain elevation in Unity units, independent of colliders.
            var worldPos = Conversions.GeoToWorldPosition(latLon, abstractMap.CenterMercator, abstractMap.WorldRelativeScale).ToVector3xz();
            worldPos.y = abstractMap.QueryElevationInUnityUnitsAt(latLon);            
            return worldPos;
        }

        public float GetMapYForPoint(Vector3 pnt)
        {
            // Casts down from 10000 units above the point with no distance limit, ignores AR
            // layers and returns the first surface hit. float.MinValue signals that nothing was
            // hit, and callers check for it.
            if (Physics.Raycast(new Ray(pnt + Vector3.up * 10000f, Vector3.down * 100000f), out RaycastHit hit, float.MaxValue, ~ARCamera.CullingMask))
                return hit.point.y;

            return float.MinValue;
        }

        #endregion

        /// <summary>
        /// Viz. http://levelup.vc/trajectory7-how-to-draw-a-map-in-unity-optimal-zoom.html
        /// </summary>
        /// <returns></returns>
        public static int GetZoom (ITrajectory trajectory, MapMode mode)
        {
            // Trajectory mode always uses the detail zoom 17.
            if (mode == MapMode.Trajectory)
                return MapControl.ZoomDetail; // Zoom by projel tratí

            if (mode == MapMode.BoundingBox)
            {
                // Scans zooms from 0 upward and stops at the first where the bounding box spans
                // enough tiles. On most platforms, if zoom 13 spans 3 by 2 and zoom 14 spans 7 by
                // 4, then 7 > 6 returns 13; a span of 5 by 3 at zoom 14 would return 14. iOS and
                // tvOS use 4 for both limits.
                for (var i = 0; i <= ZoomDetail; i++)
                {
                    var zoom = TrajectoryTileProvider.GetBoundingBoxTileSize(trajectory, i);

                    if (BuildConfig.IsIOs || BuildConfig.IsTvOs)
                    {
                        if (zoom.x > 4 || zoom.y > 4)
                            return i - 1;

                        if (zoom.x >= 4 || zoom.y >= 4)
                            return i;
                    }
                    else
                    {
                        if (zoom.x > 6 || zoom.y > 6)
                            return i - 1;

                        if (zoom.x >= 5 || zoom.y >= 5)
                            return i;
                    }
                }
            }

            // Reached when no zoom up to 17 meets the limits, or when the mode is neither
            // Trajectory nor BoundingBox.
            return MapControl.ZoomDetail;
        }

        public double GetElevation(double lat, double lon)
        {
            // IElevationProvider lookup in metres, unlike GetWorldPosition, which returns Unity
            // units.
            var y = abstractMap.QueryElevationInMetersAt(new Vector2d(lat, lon));
            return y;
        }
    }
}
