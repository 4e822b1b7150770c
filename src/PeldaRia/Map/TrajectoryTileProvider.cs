/*
 * Decides which Mapbox tiles a trajectory needs at a given zoom: either the tiles its polyline
 * crosses, widened by a dilation radius, or a block over its bounding box padded to a square. The
 * provider holds this set as its active extent, recomputes it in UpdateTileExtent, reports it
 * through OnExtentChanged and lets Mapbox drop any tile outside it. MapControl also calls the
 * static helpers to pick a zoom and to list the tiles it waits for. TrajectoryTileProviderOptions
 * carries the trajectory, mode and dilation, plus the style, collider and cache settings that
 * MapControl reads.
 */
using Mapbox.Map;
using Mapbox.Unity;
using Mapbox.Unity.Map;
using Mapbox.Unity.Utilities;
using Mapbox.Utils;
using PeldaRia.GeoMaths;
using PeldaRia.Trajectories;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.Map
{
    public class TrajectoryTileProvider : Mapbox.Unity.Map.TileProviders.AbstractTileProvider
    {
        private TrajectoryTileProviderOptions trajectoryTileProviderOptions;
        private bool initialized;

        public override void OnInitialized()
        {
            // Without options set beforehand, the defaults are used: Trajectory mode, dilation 0
            // and no trajectory.
            if (Options != null)            
                trajectoryTileProviderOptions = (TrajectoryTileProviderOptions)Options;
            else
                trajectoryTileProviderOptions = new TrajectoryTileProviderOptions();                        

            initialized = true;

            // Starts with an empty extent, so no tiles are requested until UpdateTileExtent runs.
            _currentExtent.activeTiles = new HashSet<UnwrappedTileId>();
        }

        public override void UpdateTileExtent()
        {            
            if (!initialized || Options == null)
                return;
                        
            // Uses the zoom the map currently reports rather than MapControl.ZoomLevel.
            _currentExtent.activeTiles = GetTileIds(trajectoryTileProviderOptions, _map.AbsoluteZoom);

            OnExtentChanged();
        }
               
        public override bool Cleanup(UnwrappedTileId tile)
        {
            // Returns true, which lets Mapbox remove the tile, only for tiles outside the current
            // extent.
            return !ContainsTile(tile);
        }

        public override void SetOptions(ITileProviderOptions options)
        {
            base.SetOptions(options);
            // Options of another type leave this null.
            trajectoryTileProviderOptions = options as TrajectoryTileProviderOptions;
        }

        public bool ContainsTile (UnwrappedTileId tile)
            => _currentExtent.activeTiles.Contains(tile);

        public static Vector2Int GetBoundingBoxTileSize (ITrajectory trajectory, int zoom)
        {
            var bounds = trajectory.Bounds;
            var topLeft = Conversions.LatitudeLongitudeToTileId(bounds.North, bounds.West, zoom);
            var bottomRight = Conversions.LatitudeLongitudeToTileId(bounds.South, bounds.East, zoom);
            // These are differences of tile indexes, not tile counts: a box covering tiles 10 to
            // 12 across gives 2. Tile Y grows southward, so both parts are normally non-negative.
            return new Vector2Int(bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y);
        }

        public static HashSet<UnwrappedTileId> GetTileIds (TrajectoryTileProviderOptions options, int zoom)
        {
            if (options.mode == MapMode.Trajectory)
                return GetLineTileIds(options.trajectory, zoom, options.dilation);

            if (options.mode == MapMode.BoundingBox)
                return GetBoundingBoxTileIds(options.trajectory, zoom, options.dilation);

            // Any other mode yields null.
            return null;
        }

        public static HashSet<UnwrappedTileId> GetBoundingBoxTileIds(ITrajectory trajectory, int zoom, int dilation = 0)
        {
            var tileIds = new HashSet<UnwrappedTileId>();

            var topLeft = Conversions.LatitudeLongitudeToTileId(trajectory.Bounds.North, trajectory.Bounds.West, zoom);
            var bottomRight = Conversions.LatitudeLongitudeToTileId(trajectory.Bounds.South, trajectory.Bounds.East, zoom);

            var xMin = Math.Min(topLeft.X, bottomRight.X);
            var yMin = Math.Min(topLeft.Y, bottomRight.Y);
            var xMax = Math.Max(topLeft.X, bottomRight.X);
            var yMax = Math.Max(topLeft.Y, bottomRight.Y);

            var wide = xMax - xMin;
            var height = yMax - yMin;

            // Pads the shorter side so the block is square, putting any odd extra tile on the max
            // side. Example: x 10..12 and y 20..25 give wide 2, height 5 and diff 3, so x becomes
            // 9..14 and the block is 6 by 6 tiles.
            var diff = Math.Abs(wide - height);

            if(diff > 0)
            {
                if(wide < height)
                {
                    xMin -= diff / 2;
                    xMax += diff - diff / 2;
                }
                else
                {
                    yMin -= diff / 2;
                    yMax += diff - diff / 2;
                }
            }

            // Both bounds are inclusive.
            for (int x = xMin; x <= xMax; x++)
                for (int y = yMin; y <= yMax; y++)
                    tileIds.Add(new UnwrappedTileId(zoom, x, y));

            return tileIds;
        }

        public static HashSet<UnwrappedTileId> GetLineTileIds(ITrajectory trajectory, int zoom, int dilation = 0)
        {
            var tileIds = new HashSet<UnwrappedTileId>();

            var point = trajectory[0];
            var previous = Conversions.LatitudeLongitudeToTileId(point.lat, point.lon, zoom);

            // For each segment, the squares around both endpoints and the line between them are
            // added, and the set merges repeats. A one-point trajectory yields no tiles, because
            // tiles are added only inside this loop.
            for (int i = 1; i < trajectory.PointCount; i++)
            {
                point = trajectory[i];
                var next = Conversions.LatitudeLongitudeToTileId(point.lat, point.lon, zoom);

                foreach (var p in GetPointsAround(previous.X, previous.Y, dilation))
                    tileIds.Add(new UnwrappedTileId(zoom, p.x, p.y));

                foreach (var p in GetPointsOnLine(previous.X, previous.Y, next.X, next.Y, dilation))
                    tileIds.Add(new UnwrappedTileId(zoom, p.x, p.y));

                foreach (var p in GetPointsAround(next.X, next.Y, dilation))
                    tileIds.Add(new UnwrappedTileId(zoom, p.x, p.y));

                previous = next;
            }

            return tileIds;
        }


        private static IEnumerable<Vector2Int> GetPointsAround(int x0, int y0, int w)
        {
            // Yields a (2w + 1) by (2w + 1) square, for example 9 cells for w = 1.
            for (int x = x0 - w; x <= x0 + w; x++)
                for (int y = y0 - w; y <= y0 + w; y++)
                    yield return new Vector2Int(x, y);
        }

        private static IEnumerable<Vector2Int> GetPointsOnLine(int x0, int y0, int x1, int y1, int w = 0)
        {
            // Bresenham line: swapping the axes for steep lines, and the endpoints for leftward
            // lines, lets x advance by one each step while y steps whenever the accumulated error
            // goes negative.
            bool steep = Math.Abs(y1 - y0) > Math.Abs(x1 - x0);

            if (steep)
            {
                int aux = x0;
                x0 = y0;
                y0 = aux;

                aux = x1;
                x1 = y1;
                y1 = aux;
            }

            if (x0 > x1)
            {
                int aux = x0;
                x0 = x1;
                x1 = aux;

                aux = y0;
                y0 = y1;
                y1 = aux;
            }

            int dx = x1 - x0;
            int dy = Math.Abs(y1 - y0);
            int error = dx / 2;
            int ystep = (y0 < y1) ? 1 : -1;
            int y = y0;

            // Each column emits 2w + 1 cells across the minor axis. Example from (0,0) to (4,2):
            // dx is 4, dy is 2 and error starts at 2; y steps after x 1 and after x 3, giving
            // (0,0), (1,0), (2,1), (3,1), (4,2).
            for (int x = x0; x <= x1; x++)
            {
                for (int i = -w; i <= w; i++)
                    yield return new Vector2Int(steep ? (y + i) : x, steep ? x : (y + i));

                error -= dy;

                if (error < 0)
                {
                    y += ystep;
                    error += dx;
                }
            }
        }
    }

    /// <summary>
    /// Both SetOptions overloads copy only trajectory, mode and dilation; the remaining fields are
    /// read by MapControl.Initialize.
    /// </summary>
    [Serializable]
    public class TrajectoryTileProviderOptions : ExtentOptions
    {
        private static AiUnity.NLog.Core.NLogger log = PeldaRia.Logging.SydenorLogger.GetLogger();

        /// <summary>
        /// The trajectory the tiles are taken for
        /// </summary>
        public ITrajectory trajectory;

        /// <summary>
        /// Whether tiles follow the trajectory line or cover its bounding box
        /// </summary>
        public MapMode mode = MapMode.Trajectory;

        /// <summary>
        /// Dilation / expansion of visible tiles.
        /// </summary>
        public int dilation;

        /// <summary>
        /// Passed to the terrain layer to enable colliders, which the raycasts in
        /// MapControl.GetMapYForPoint can hit.
        /// </summary>
        public bool Colliders;

        public string MapStyle;

        /// <summary>
        /// Passed to MapboxLocalStorage, where CachePath becomes the cache's root folder.
        /// </summary>
        public int CacheId;
        public string CachePath;

        #region ExtentOptions
        /// <summary>
        /// Sets the options for this instance.
        /// </summary>
        /// <param name="extentOptions">TrajectoryTileProviderOptions.</param>
        public override void SetOptions(Mapbox.Unity.Map.ExtentOptions extentOptions)
        {
            var options = extentOptions as TrajectoryTileProviderOptions;

            if (options != null)
            {
                trajectory = options.trajectory;
                mode = options.mode;
                dilation = options.dilation;
            }
            else
            {
                // A mismatched type is only logged, and the current values stay.
                log.Error("ExtentOptions type mismatch : Using " + extentOptions.GetType() + " to set extent of type " + (this.GetType()));
            }
        }

        public void SetOptions (Trajectory trajectory, MapMode mode, int dilation)
        {
            this.trajectory = trajectory;
            this.mode = mode;
            this.dilation = dilation;
        }

        #endregion
    }
}
