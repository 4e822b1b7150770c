/*
 * Maps the desktop view's screen scale to its total height, matching floats exactly; any scale
 * other than the six listed falls back to the scale-1 height of 643.
 */
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Training.RidersList
{
    public class RidersViewDesktop : RidersViewBase
    {
        public override float GetViewHeight()
        {
            switch (ScreenScale)
            {
                case 1f: return 643;
                case 1.1f: return 555;
                case 1.2f: return 513;
                case 1.3f: return 467;
                case 1.4f: return 426;
                case 1.5f: return 386;
                default: return 643;
            }
        }
    }
}
