/*
 * Chooses which video player backend to use on Android.
 */
namespace Sydenor.UI.Video
{
	public enum AndroidVideoPlayerType
	{
		UnityVideoPlayer,
		AVProVideoPlayer,
	}
}
