/*
 * Provides the current distance both within a lap and along the route.
 */
namespace PeldaRia.Video
{
	public interface IDistanceSource
	{
		float LapDistance { get; }
		float RouteDistance { get; }
	}
}
