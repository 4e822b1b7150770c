/*
 * Where video comes from: None as value 0, Stream or File.
 */
namespace Sydenor.UI.Video
{
	public enum VideoSource
	{
		None,
		Stream,
		File,
	}
}
