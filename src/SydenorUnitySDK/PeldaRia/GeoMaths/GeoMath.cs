using System;
using PeldaRia.Maths;

namespace PeldaRia.GeoMaths
{
	/// <summary>
	/// Geomath class for calculating geo data with earth as sphere.
	/// </summary>
	public static class GeoMath
	{
		public static readonly Ellipsoid Ellipsoid = Ellipsoid.WGS84;

		/// <summary>
		/// Calculates the direction from the position (lat1, lon1) on the earth's surface to (lat2, lon2).
		/// Units is degrees, output in range [-180, 180].
		/// </summary>
		/// <param name="lat1"> Latitude of position 1 in degrees (-90, 90).</param>
		/// <param name="lon1"> Longitude of position 1 in degrees (-180, 180).</param>
		/// <param name="lat2"> Latitude of position 2 in degrees (-90, 90).</param>
		/// <param name="lon2"> Longitude of position 2 in degrees (-180, 180).</param>

		public static double BearingTo(double lat1, double lon1, double lat2, double lon2)
		{
			// From http://www.movable-type.co.uk/scripts/latlong.html
			const double deg2rad = Math.PI / 180;
			double lat1Rad = deg2rad * lat1;
			double lon1Rad = deg2rad * lon1;
			double lat2Rad = deg2rad * lat2;
			double lon2Rad = deg2rad * lon2;
			double dLon = lon2Rad - lon1Rad;

			double y = Math.Sin(dLon) * Math.Cos(lat2Rad);
			double x = Math.Cos(lat1Rad) * Math.Sin(lat2Rad)
					   - Math.Sin(lat1Rad) * Math.Cos(lat2Rad) * Math.Cos(dLon);

			double bearingRad = Math.Atan2(y, x);
			// Atan2 limits this to (-180, 180], with 0 meaning north and 90 east. Equal points
			// give 0.
			return (180 / Math.PI) * bearingRad; // In degrees.
		}
		
		public static double ToBearing360(double bearing)
		{
			// Maps (-180, 180] to [0, 360), so -90 becomes 270. C# % keeps the dividend's sign, so
			// input below -360 stays negative: -450 gives -90.
			return (bearing + 360) % 360;
		}

		/// <summary>
		/// Maps any angle to (-180, 180]. For example, 270 gives -90 and -190 gives 170.
		/// </summary>
		public static double FromBearing360(double bearing360)
		{
			bearing360 %= 360;
			
			if (bearing360 < 0)
			{
				bearing360 += 360;
			}
			
			return bearing360 > 180 ? bearing360 - 360 : bearing360;
		}
	}
}
