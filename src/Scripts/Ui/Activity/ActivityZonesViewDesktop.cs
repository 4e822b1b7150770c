/*
 * Zones view at the 447-wide desktop size.
 */
namespace Sydenor.UI.Activity
{
    public class ActivityZonesViewDesktop : ActivityZonesViewBase
    {
        protected override float ViewWidth => 447;
    }
}
