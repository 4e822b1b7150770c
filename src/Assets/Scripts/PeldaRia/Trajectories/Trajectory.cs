/*
 * Holds a route as a four-dimensional linear curve keyed by cumulative distance; each point stores
 * three n-vector components plus elevation. Load must run first: it fills the curve, the
 * latitude/longitude bounds and a parallel list of cumulative ascent. Queries then locate the
 * surrounding points by distance and interpolate position, elevation, slope, climb or bearing.
 * SetElevation later overwrites the elevation coordinate and rebuilds the ascent list from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mapbox.Utils;
using PeldaRia.GeoMaths;
using PeldaRia.Maths;
using PeldaRia.Maths.Spline;

namespace PeldaRia.Trajectories
{
    public class Trajectory : ITrajectory
    {
        /// <summary>
        /// Coordinates 0 to 2 are the n-vector from Transformation.SphericalToNVector and
        /// coordinate 3 is elevation. The curve parameter is distance along the route.
        /// </summary>
        private LinearSplineCurve trajectory;
        private Vector2dBounds bounds;
        /// <summary>
        /// climbs[i] totals only the positive elevation gains from the first point up to point i,
        /// so elevations 100, 90, 120 give 0, 0, 30.
        /// </summary>
        private List<double> climbs;
        public int PointCount => trajectory.Count;
        public double Length { get; private set; }
        public Vector2dBounds Bounds => bounds;
        /// <summary>
        /// Total ascent of the whole route, read at the last point.
        /// </summary>
        public double Climb => GetClimbAt(PointCount - 1);

        public int GetIndex(double distance) => trajectory.Index(distance);
        public int GetIndex(double distance, int start) => trajectory.Index(distance, start);
        public double GetDistanceAt(int index) => trajectory.TAt(index);


        public GeoPoint this[int index] => GetPointAt(index);

        public GeoPoint GetPoint(double distance)
        {
            // Outside the distance range the curve returns its first or last point, so positions
            // are held at the ends rather than extrapolated.
            var point = trajectory.Point(distance);
            Transformation.NVectorToSpherical(point[0], point[1], point[2], out var latRad, out var lonRad);
            return GeoPoint.CreateRad(latRad, lonRad, point[3]);
        }

        public GeoPoint GetPointAt(int index)
        {
            var point = trajectory.PointAt(index);
            Transformation.NVectorToSpherical(point[0], point[1], point[2], out var latRad, out var lonRad);
            return GeoPoint.CreateRad(latRad, lonRad, point[3]);
        }

        public Vector2d GetLatLon(double distance)
        {
            GetLatLon(distance, out var lat, out var lon);
            return new Vector2d(lat, lon);
        }

        public void GetLatLon(double distance, out double lat, out double lon)
        {
            var point = trajectory.Point(distance);
            Transformation.NVectorToSpherical(point[0], point[1], point[2], out var latRad, out var lonRad);
            lat = latRad * VTMath.Rad2Deg;
            lon = lonRad * VTMath.Rad2Deg;
        }

        public Vector2d GetLatLonAt(int index)
        {
            GetLatLonAt(index, out var lat, out var lon);
            return new Vector2d(lat, lon);
        }

        public void GetLatLonAt(int index, out double lat, out double lon)
        {
            var point = trajectory.PointAt(index);
            Transformation.NVectorToSpherical(point[0], point[1], point[2], out var latRad, out var lonRad);
            lat = latRad * VTMath.Rad2Deg;
            lon = lonRad * VTMath.Rad2Deg;
        }

        public double GetElevation(double distance) => trajectory.Coord(distance, 3);
        public double GetElevationAt(int index) => trajectory.CoordAt(index, 3);

        /// <summary>
        /// Before the first point the first segment's slope is used, and past the last point the
        /// slope is 0. Otherwise it is the segment ending at the found index, as elevation change
        /// per unit of distance.
        /// </summary>
        public double GetSlope(double distance)
        {
            var index = GetIndex(distance);
            if (index == 0) return GetSlopeAtSegment(0);
            if (index == PointCount) return 0;
            return GetSlopeAtSegment(index - 1);
        }

        public double GetSlopeAtSegment(int index)
        {
            // Two points at the same distance give slope 0 instead of a division by zero.
            var deltaX = (GetDistanceAt(index + 1) - GetDistanceAt(index));
            if (deltaX > 0f)
            {
                var deltaY = (GetElevationAt(index + 1) - GetElevationAt(index));
                return deltaY / deltaX;
            }
            return 0f;
        }

        public double GetClimb(double distance)
        {
            var index = GetIndex(distance);
            if (index == 0) return climbs[0];
            if (index == PointCount) return climbs[climbs.Count - 1];
            // Linear between neighbouring points and held constant beyond either end of the route.
            return VTMath.Lerp(GetDistanceAt(index - 1), climbs[index - 1], GetDistanceAt(index), climbs[index], distance);
        }

        public double GetClimbAt(int index) => climbs[index];

        /// <summary>
        /// Absolute difference, so the order of the two distances does not matter.
        /// </summary>
        public double GetClimbBetween(double distance1, double distance2) => Math.Abs(GetClimb(distance1) - GetClimb(distance2));

        public double GetBearingAt(int segment)
        {
            var point1 = GetLatLonAt(segment);
            var point2 = GetLatLonAt(segment + 1);
            return GeoMath.BearingTo(point1.x, point1.y, point2.x, point2.y);
        }

        /// <summary>
        /// Blends bearings between segment midpoints instead of jumping at each point. With points
        /// at 0, 10 and 30 and distance 12, the center point is index 1 and the midpoints are 5 and
        /// 20. The result lies 7/15 of the way from segment 0's bearing to segment 1's. Near either
        /// end of the route the end segment's bearing is returned as is.
        /// </summary>
        public double GetBearingSmooth(double distance)
        {
            var index = GetIndexOfBearingCenterPoint(distance);
            if (index == 0) return GetBearingAt(0);
            if (index == PointCount - 1) return GetBearingAt(PointCount - 2);

            var d1 = GetDistanceAt(index - 1);
            var d2 = GetDistanceAt(index);
            var d3 = GetDistanceAt(index + 1);
            var centerD1 = VTMath.Lerp(d1, d2, 0.5);
            var centerD2 = VTMath.Lerp(d2, d3, 0.5);

            var bearing1 = GetBearingAt(index - 1);
            var bearing2 = GetBearingAt(index);
            // Bearings less than 180 apart are blended directly. Otherwise both pass through
            // ToBearing360 before the blend, and the result passes back through FromBearing360.
            if (Math.Abs(bearing2 - bearing1) < 180.0)
            {
                return VTMath.Lerp(centerD1, bearing1, centerD2, bearing2, distance);
            }

            bearing1 = GeoMath.ToBearing360(bearing1);
            bearing2 = GeoMath.ToBearing360(bearing2);
            return GeoMath.FromBearing360(VTMath.Lerp(centerD1, bearing1, centerD2, bearing2, distance));
        }

        /// <summary>
        /// Picks the point whose two adjacent segment midpoints enclose distance. That is the found
        /// index if distance lies past the midpoint of the segment before it, and the point before
        /// otherwise. The result is 0 before the first point and PointCount - 1 past the last.
        /// </summary>
        private int GetIndexOfBearingCenterPoint(double distance)
        {
            var index = GetIndex(distance);
            if (index == 0) return 0;
            if (index == PointCount) return PointCount - 1;

            var d1 = GetDistanceAt(index - 1);
            var d2 = GetDistanceAt(index);

            var center = VTMath.Lerp(d1, d2, 0.5);
            if (distance > center) return index;
            return index - 1;
        }

        /// <summary>
        /// All elevations are replaced before climbs are recomputed, because each climb step reads
        /// two neighbouring elevations. climbs[0] keeps its value.
        /// </summary>
        public void SetElevation(IElevationProvider elevationProvider)
        {
            for (var i = 0; i < PointCount; ++i)
            {
                var latLon = GetLatLonAt(i);
                var elevation = elevationProvider.GetElevation(latLon.x, latLon.y);
                trajectory.SetCoordAt(i, 3, elevation);
            }
            for (var i = 1; i < PointCount; ++i)
                climbs[i] = climbs[i - 1] + Math.Max(0, GetElevationAt(i) - GetElevationAt(i - 1));
        }

        public Trajectory() { }

        /// <summary>
        /// At least one point is required, since the bounds start from geoPoints[0]. Distances must
        /// never decrease, or an ArithmeticException is thrown.
        /// </summary>
        public void Load(IList<GeoPoint> geoPoints, IList<double> distances)
        {
            if (geoPoints == null)
            {
                throw new ArgumentNullException(nameof(geoPoints));
            }
            if (distances == null)
            {
                throw new ArgumentNullException(nameof(distances));
            }
            if (distances.Count != geoPoints.Count)
            {
                throw new ArgumentException("Geo points collection and distance collection must have same number of elements");
            }

            trajectory = new LinearSplineCurve(4);
            bounds = new Vector2dBounds(geoPoints[0].latLon, geoPoints[0].latLon);

            climbs = new List<double>();
            for (int i = 0; i < geoPoints.Count; i++)
            {
                GeoPoint geoPoint = geoPoints[i];
                double distance = distances[i];
                Transformation.SphericalToNVector(geoPoint.latRad, geoPoint.lonRad, out var x, out var y, out var z);
                if (i == 0)
                {
                    trajectory.AddPoint(distance, new double[] { x, y, z, geoPoint.ele });
                    climbs.Add(0);
                }
                else
                {
                    // Skip points closer than 1 to the previous one, except the last point
                    var index = trajectory.Count - 1;
                    // Compares against the last kept point, not the previous input point, so a run
                    // of short steps is skipped until the accumulated gap reaches 1.
                    var point = trajectory.PointAt(index);
                    var previousDistance = trajectory.TAt(index);
                    var deltaDistance = distance - previousDistance;
                    if (distance - previousDistance < 0f)
                        throw new ArithmeticException($"Inconsistency in distance collection. Distance at  index [${i}] is lower then  previous one");
                    // The final input point is never skipped, so the curve reaches the end of the
                    // route.
                    if (deltaDistance < 1f && i < geoPoints.Count - 1) continue;

                    trajectory.AddPoint(distance, new double[] { x, y, z, geoPoint.ele });
                    // Bounds grow only with points that are kept.
                    bounds.Extend(geoPoint.latLon);

                    climbs.Add(climbs[index] + Math.Max(0, geoPoint.ele - point[3]));
                }
            }

            // Equals the final input distance, because the last point is never skipped.
            Length = trajectory.LastT;
        }
    }
}
