/*
 * Provides a single current speed reading as a float.
 */
namespace PeldaRia.Video
{
	public interface ISpeedSource
	{
		float Speed { get; }
	}
}
