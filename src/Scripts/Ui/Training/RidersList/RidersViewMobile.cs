/*
 * Same height mapping for mobile with smaller heights, from 453 at scale 1 down to 261 at 1.5; any
 * other scale uses 453.
 */
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Training.RidersList
{
    public class RidersViewMobile : RidersViewBase
    {
        public override float GetViewHeight()
        {
            switch (ScreenScale)
            {
                case 1f: return 453;
                case 1.1f: return 396;
                case 1.2f: return 356;
                case 1.3f: return 316;
                case 1.4f: return 283;
                case 1.5f: return 261;
                default: return 453;
            }
        }
    }
}
