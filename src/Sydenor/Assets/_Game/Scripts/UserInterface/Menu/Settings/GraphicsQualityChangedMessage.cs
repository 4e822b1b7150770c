/*
 * Carries a new graphics quality level as an int, which only the constructor sets.
 */
namespace Sydenor.UI.Menu.Settings
{
    public class GraphicsQualityChangedMessage
    {
        public int GraphicsQuality { get; private set; }

        public GraphicsQualityChangedMessage(int quality)
        {
            GraphicsQuality = quality;
        }
    }
}
