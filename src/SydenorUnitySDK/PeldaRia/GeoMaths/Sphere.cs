/*
 * Models the Earth as a sphere of radius R, given directly or taken from an ellipsoid's average
 * radius of curvature at a latitude. It provides great-circle and chord distances, conversions
 * between small metre offsets and radians, and longitude normalization. Distances go through
 * Transformation's coordinate conversions. The setter of R keeps a cached inverse that the
 * northward conversions use.
 */
using System;
using PeldaRia.Maths;

namespace PeldaRia.GeoMaths
{
    public class Sphere
    {
	    public Sphere(Ellipsoid ellipsoid, double latRad)
	    {
		    R = ellipsoid.GetAverageRadiusOfCurvature(latRad);
	    }

	    public Sphere(double r)
	    {
		    R = r;
	    }
	    
	    public static double AverageRadiusOfCurvatureWGS84 = 6381453.683;
	    
	    public double R
	    {
		    get => r;

		    // Every radius change also refreshes inv_r; an R of 0 makes it infinite.
		    set
		    {
			    r = value;
			    inv_r = 1 / value;
		    }
	    }
	    
	    /// <summary>
	    /// Radius of the circle of latitude, which shrinks to 0 at the poles.
	    /// </summary>
	    public double GetRadiusInLat(double latRad)
	    {
		    return r * Math.Cos(latRad);
	    }

	    public double GetOrthodrome(double latRad0, double lonRad0, double latRad1, double lonRad1)
	    {
		    double x0, y0, z0;
		    Transformation.SphericalToNVector(latRad0, lonRad0, out x0, out y0, out z0);

		    double x1, y1, z1;
		    Transformation.SphericalToNVector(latRad1, lonRad1, out x1, out y1, out z1);
		    
		    return GetOrthodrome(x0, y0, z0, x1, y1, z1);
	    }
	    
	    public double GetOrthodrome(double x0, double y0, double z0, double x1, double y1, double z1)
	    {
		    // The dot product of two unit vectors is the cosine of the central angle; clamping
		    // keeps rounding from pushing it outside Acos's domain. Example: two equator points
		    // 90° apart give 0, so the result is R·π/2.
		    var z = x0 * x1 + y0 * y1 + z0 * z1;
		    z = VTMath.Clamp(z, -1, 1);
		    return r * Math.Acos(z);
	    }

	    public double GetNearestDistance(double latRad0, double lonRad0, double latRad1, double lonRad1)
	    {
		    double x0, y0, z0;
		    Transformation.SphericalToCartesian(latRad0, lonRad0, r, out x0, out y0, out z0);

		    double x1, y1, z1;
		    Transformation.SphericalToCartesian(latRad1, lonRad1, r, out x1, out y1, out z1);
		    
		    return GetNearestDistance(x0, y0, z0, x1, y1, z1);
	    }

	    /// <summary>
	    /// Straight chord through the sphere, shorter than the orthodrome for any two distinct
	    /// points.
	    /// </summary>
	    public double GetNearestDistance(double x0, double y0, double z0, double x1, double y1, double z1)
	    {
		    var dx = x1 - x0;
		    var dy = y1 - y0;
		    var dz = z1 - z0;
		    return Math.Sqrt(dx * dx + dy * dy + dz * dz);
	    }

	    /// <summary>
	    /// Flat local approximation; east offsets grow without bound near the poles, and results
	    /// are not wrapped. Example: with R = 6,400,000 m at latitude 60°, 6,400 m north adds 0.001
	    /// rad and 3,200 m east adds 0.001 rad.
	    /// </summary>
	    public void TranslateCoord(double latRad0, double lonRad0, double distNorth, double distEast, 
		    out double latRad1, out double lonRad1)
	    {
		    var deltaLat = inv_r * distNorth;
		    var deltaLon = distEast / GetRadiusInLat(latRad0);
		    
		    latRad1 = latRad0 + deltaLat;
		    lonRad1 = lonRad0 + deltaLon;
	    }
	    
	    public float GetOrthodrome(double deltaLatRad)
	    {
		    return (float) (r * deltaLatRad);
	    }
	    
	    public float GetOrthodrome(double deltaLonRad, double latRad)
	    {
		    return (float) (r * Math.Cos(latRad) * deltaLonRad);
	    }
	    
	    public double GetDeltaLatitude(float dN)
	    {
		    return inv_r * dN;
	    }
	    
	    public double GetDeltaLongitude(float dE, double latRad)
	    {
		    return dE / GetRadiusInLat(latRad);
	    }

	    /// <summary>
	    /// Normalizes to [-180, 180): 540 → 180 → -180, and -190 → 170.
	    /// </summary>
	    public static double GetLongitude(double angleDeg)
	    {
		    if (Math.Abs(angleDeg) >= 360)
		    {
			    angleDeg %= 360;
		    }
		    
		    if (angleDeg >= 180)
		    {
			    return angleDeg - 360;
		    }
		    
		    if (angleDeg < -180)
		    {
			    return angleDeg + 360;
		    }

		    return angleDeg;
	    }
	    
	    /// <summary>
	    /// Shortest signed difference, assuming both inputs lie in [-180, 180]: from 170 to -170 is
	    /// -340, which becomes 20.
	    /// </summary>
	    public static double GetDeltaLongitude(double lonDeg0, double lonDeg1)
	    {
		    var lonDeltaDeg = lonDeg1 - lonDeg0;
		    if (lonDeltaDeg < -180)
		    {
			    return 360 + lonDeltaDeg;
		    }

		    if (lonDeltaDeg > 180)
		    {
			    return -360 + lonDeltaDeg;
		    }
		    
		    return lonDeltaDeg;
	    }

	    public static bool CheckLatitude(double latDeg)
	    {
		    return Math.Abs(latDeg) <= 90;
	    }
	    
	    public static bool CheckLongitude(double lonDeg)
	    {
		    return Math.Abs(lonDeg) <= 180;
	    }
	    
	    private double r;

	    private double inv_r;
    }
}
