/*
 * Converts between latitude and longitude in radians and 3D Cartesian points, either scaled by a
 * radius or as unit n-vectors. In both, z points toward the north pole and x toward longitude 0.
 */
using System;
using PeldaRia.Maths;

namespace PeldaRia.GeoMaths
{
	public static class Transformation
	{
		public static void SphericalToCartesian(double latRad, double lonRad, double r, 
																		out double x, out double y, out double z)
		{
			var sinLat = Math.Sin(latRad);
			var cosLat = Math.Cos(latRad);
			var sinLon = Math.Sin(lonRad);
			var cosLon = Math.Cos(lonRad);

			x = r * cosLat * cosLon;
			y = r * cosLat * sinLon;
			z = r * sinLat;
		}

		public static void CartesianToSperical(double x, double y, double z, 
																		out double latRad, out double lonRad, out double r)
		{
			r = Math.Sqrt(x * x + y * y + z * z);
			// Clamping guards Asin against rounding just past ±1.
			z = VTMath.Clamp(z / r, -1, 1);

			latRad = Math.Asin(z);
			lonRad = Math.Atan2(y, x);
		}

		public static void SphericalToNVector(double latRad, double lonRad, out double x, out double y, out double z)
		{
			var sinLat = Math.Sin(latRad);
			var cosLat = Math.Cos(latRad);
			var sinLon = Math.Sin(lonRad);
			var cosLon = Math.Cos(lonRad);

			x = cosLat * cosLon;
			y = cosLat * sinLon;
			z = sinLat;
		}

		/// <summary>
		/// Expects a unit vector: only z is clamped, and x and y are used as given. Example: (0, 1,
		/// 0) gives latitude 0 and longitude π/2.
		/// </summary>
		public static void NVectorToSpherical(double x, double y, double z, out double latRad, out double lonRad)
		{
			z = VTMath.Clamp(z, -1, 1);
			latRad = Math.Asin(z);
			lonRad = Math.Atan2(y, x);
		}
	}
}
