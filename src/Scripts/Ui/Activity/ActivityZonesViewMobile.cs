/*
 * Zones view at the 340-wide mobile size.
 */
namespace Sydenor.UI.Activity
{
    public class ActivityZonesViewMobile : ActivityZonesViewBase
    {
        protected override float ViewWidth => 340;
    }
}
