/*
 * Converts between distance and video frame, and reports video speed at a given distance and
 * averaged between two frames.
 */
namespace PeldaRia.Video
{
	public interface IVideoSync
	{
		float GetVideoSpeedAtDistance(float distance);
		float LastVideoFrame { get; }
		float GetVideoFrameAtDistance(float distance);
        float GetDistanceForVideoFrame(float frame);
		float AverageVideoSpeed(float startFrame, float endFrame);
	}
}
