/*
 * Read-only contract for a geographic path, queried either by point index or by distance along it,
 * with GetIndex and GetDistanceAt converting between the two. Most lookups come in pairs, one
 * taking a distance and one an index, and return a point, a lat/lon, an elevation or a bearing.
 */
using Mapbox.Utils;
using PeldaRia.GeoMaths;

namespace PeldaRia.Trajectories
{
    public interface ITrajectory
    {
        int PointCount { get; }

        // [m]
        double Length { get; }        
        double Climb { get; }
        Vector2dBounds Bounds { get; }

        int GetIndex(double distance);
        double GetDistanceAt(int index);

        GeoPoint this[int index] { get; }
        GeoPoint GetPoint(double distance);
        GeoPoint GetPointAt(int index);

        Vector2d GetLatLon(double distance);
        Vector2d GetLatLonAt(int index);
        double GetElevation(double distance);
        double GetElevationAt(int index);

        /// <summary>
        /// bearing in degrees from north (0 - 360)
        /// </summary>
        /// <param name="segment">index of segment for laps</param>
        double GetBearingAt(int segment);
        double GetBearingSmooth(double distance);
    }
}
