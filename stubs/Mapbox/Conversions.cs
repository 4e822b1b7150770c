// Stand-in for Mapbox.Unity.Utilities: the spherical Web Mercator (EPSG:3857) conversions between latitude/longitude,
// meters and slippy-map tiles, and the Vector2d -> Vector3 extension. The formulas are the real ones.
using System;
using Mapbox.Map;
using Mapbox.Utils;
using UnityEngine;

namespace Mapbox.Unity.Utilities
{
    public static class Conversions
    {
        const double EarthRadius = 6378137;
        const double OriginShift = 2 * Math.PI * EarthRadius / 2;
        const double MaxLatitude = 85.0511287798066;

        // Latitude/longitude in degrees to Web Mercator meters (x east, y north).
        public static Vector2d LatLonToMeters(double lat, double lon)
        {
            lat = Math.Clamp(lat, -MaxLatitude, MaxLatitude);
            double x = lon * OriginShift / 180;
            double y = Math.Log(Math.Tan((90 + lat) * Math.PI / 360)) / (Math.PI / 180);
            return new Vector2d(x, y * OriginShift / 180);
        }

        public static Vector2d LatLonToMeters(Vector2d latLon) => LatLonToMeters(latLon.x, latLon.y);

        // Web Mercator meters to latitude/longitude (x latitude, y longitude).
        public static Vector2d MetersToLatLon(Vector2d m)
        {
            double lon = m.x / OriginShift * 180;
            double lat = m.y / OriginShift * 180;
            lat = 180 / Math.PI * (2 * Math.Atan(Math.Exp(lat * Math.PI / 180)) - Math.PI / 2);
            return new Vector2d(lat, lon);
        }

        // A geographic position to the map's world plane: meters from the reference point, times the scale.
        public static Vector2d GeoToWorldPosition(double lat, double lon, Vector2d refPoint, float scale = 1)
        {
            var m = LatLonToMeters(lat, lon);
            return new Vector2d((m.x - refPoint.x) * scale, (m.y - refPoint.y) * scale);
        }

        public static Vector2d GeoToWorldPosition(Vector2d latLong, Vector2d refPoint, float scale = 1) => GeoToWorldPosition(latLong.x, latLong.y, refPoint, scale);

        public static UnwrappedTileId LatitudeLongitudeToTileId(double latitude, double longitude, int zoom)
        {
            latitude = Math.Clamp(latitude, -MaxLatitude, MaxLatitude);
            double n = Math.Pow(2, zoom);
            double latRad = latitude * Math.PI / 180;
            int x = (int)Math.Floor((longitude + 180) / 360 * n);
            int y = (int)Math.Floor((1 - Math.Log(Math.Tan(latRad) + 1 / Math.Cos(latRad)) / Math.PI) / 2 * n);
            return new UnwrappedTileId(zoom, x, y);
        }

        public static Vector2d TileIdToCenterLatitudeLongitude(int x, int y, int zoom)
        {
            double n = Math.Pow(2, zoom);
            double lon = (x + 0.5) / n * 360 - 180;
            double lat = Math.Atan(Math.Sinh(Math.PI * (1 - 2 * (y + 0.5) / n))) * 180 / Math.PI;
            return new Vector2d(lat, lon);
        }

        // The width of a tile at the zoom, in Web Mercator meters.
        internal static double TileSizeMeters(int zoom) => 2 * OriginShift / Math.Pow(2, zoom);
    }

    public static class VectorExtensions
    {
        public static Vector3 ToVector3xz(this Vector2d v) => new Vector3((float)v.x, 0, (float)v.y);
    }
}
