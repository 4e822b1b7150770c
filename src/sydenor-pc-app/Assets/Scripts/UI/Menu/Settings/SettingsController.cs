/*
 * Message types published by the settings controller when the UI scale or the video quality
 * changes, each carrying the new value.
 */
namespace Sydenor.UI.Menu.Settings
{
    public class UIScaleChangedMessage
    {
        public float Scale;

        public UIScaleChangedMessage(float scale)
        {
            this.Scale = scale;
        }
    }

    public class VideoQualityChangedMessage
    {
        public int VideoQuality { get; private set; }

        public VideoQualityChangedMessage(int quality)
        {
            VideoQuality = quality;
        }
    }
}
