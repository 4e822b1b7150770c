using System;

namespace PeldaRia.GeoMaths
{
	// Kind of "struct" ellipsoid
	// This class does not provide any data about the ellipsoid, but let the user calculate on any ellipsoid
	public struct Ellipsoid
	{
		/** WGS-84 major axis, default for GPS  */
		public const double WGS84_A = 6378137;

		/** WGS-84 minor axis, default for GPS  */
		public const double WGS84_B = 6356752.314245;

		private const double THREE_DIV_TWO = 1.5;

		/** Major axis */
		public double a;

		/** Minor axis */
		public double b;

		/** Constructor */
		public Ellipsoid(double a, double b)
		{
			this.a = a;
			this.b = b;
		}

		/** The Radius Of Curvature in the prime verticle (east-west direction) at the provided latitude */
		public double GetVerticalRadiusOfCurvature(double latRad)
		{
			// From http://en.wikipedia.org/wiki/Earth_radius
			double coslat = Math.Sin(latRad), sinlat = Math.Cos(latRad);
			double an = a * sinlat, bn = b * coslat;
			double an_sqr = an * an, bn_sqr = bn * bn;
			// For WGS84 this is a (6378137 m) at latitude 0 and a²/b (about 6399594 m) at the
			// poles.
			return a * a / Math.Sqrt(an_sqr + bn_sqr);
		}

		/** The Radius of Curvature along the axis in the prime meridian at the provided latitude */
		public double GetMeridianRadiusOfCurvature(double latRad)
		{
			// From http://en.wikipedia.org/wiki/Earth_radius
			double coslat = Math.Sin(latRad), sinlat = Math.Cos(latRad);
			double an = a * sinlat, bn = b * coslat;
			double an_sqr = an * an, bn_sqr = bn * bn;
			double ab = a * b;
			// For WGS84 this is b²/a (about 6335439 m) at latitude 0 and a²/b at the poles.
			return ab * ab / Math.Pow((an_sqr + bn_sqr), THREE_DIV_TWO);
		}

		/** The average radius at a give latitude */
		public double GetAverageRadiusOfCurvature(double latRad)
		{
			double coslat = Math.Sin(latRad), sinlat = Math.Cos(latRad);
			double an = a * sinlat, bn = b * coslat;
			double an_sqr = an * an, bn_sqr = bn * bn;
			// Equals the square root of the meridian times the vertical radius. For WGS84 it is b
			// at latitude 0 and a²/b at the poles.
			return a * a * b / (an_sqr + bn_sqr);
		}

		/** The const for Mercator because phi is: dphi = e * sphi */
		public double GetFirstEccentricity()
		{
			// For WGS84 the squared value is about 0.00669438.
			return Math.Sqrt(1.0 - (b * b) / (a * a));
		}

		/** Geomentrix parameter for Loxodrome */
		public double GetSecondEccentricity()
		{
			// For WGS84 the squared value is about 0.00673950.
			return Math.Sqrt(a * a / (b * b) - 1.0);
		}

		public double GetFirstEccentricitySqr()
		{
			return 1.0 - (b * b) / (a * a);
		}

		public double GetSecondEccentricitySqr()
		{
			return a * a / (b * b) - 1.0;
		}

		/** The Flattening in unit length, zero (0) for spheres  */
		public double GetFlattening()
		{
			// For WGS84 about 1/298.257.
			return (a - b) / a;
		}

		/** Flattening as a harmonic 1/n */
		public double GetInverseFlattening()
		{
			return a / (a - b);
		}

		/** WGS84 as default/pre-set values */
		public static Ellipsoid WGS84
		{
			get { return new Ellipsoid(WGS84_A, WGS84_B); }
		}
	}
}
