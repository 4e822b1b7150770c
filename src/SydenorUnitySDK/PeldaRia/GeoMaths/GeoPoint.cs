using System;
using Mapbox.Unity.Map;
using Mapbox.Utils;
using PeldaRia.Maths;

namespace PeldaRia.GeoMaths
{
	/// <summary>
	/// Latitude and longitude point within the Earth's coordinate system
	/// </summary>
	public class GeoPoint
	{
		/// <summary>
		/// Latitude (lat) and longitude (lon) specified in decimal degrees (DD). This format supports centimeter-level
		/// accuracy and is useful for administrative, mapping, and other applications.
		/// </summary> 
		public Vector2d latLon;

		/// <summary>
		/// Elevation above the WGS84 ellipsoid, in meters
		/// </summary> 
		public double ele;

		/// <summary>
		/// x holds latitude and y longitude, the reverse of the usual east/north order.
		/// </summary>
		public double lat => latLon.x;

		public double lon => latLon.y;

		public double latRad => lat * (Math.PI / 180);

		public double lonRad => lon * (Math.PI / 180);

		public GeoPoint() { }

		public GeoPoint(Vector2d latLon, double ele)
		{
			this.latLon = latLon;
			this.ele = ele;
		}

		public GeoPoint(double lat, double lon, double ele)
		{
			latLon = new Vector2d(lat, lon);
			this.ele = ele;
		}

		/// <summary>
		/// Inverse of latRad and lonRad; elevation passes through unchanged.
		/// </summary>
		public static GeoPoint CreateRad(double latRad, double lonRad, double ele)
		{
			return new GeoPoint(
				latRad * (180 / Math.PI), 
				lonRad * (180 / Math.PI),
				ele);
		}
	}
}
