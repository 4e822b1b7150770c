/*
 * Ride figures at the 447-wide desktop size.
 */
namespace Sydenor.UI.Activity
{
    public class ActivityInfoViewDesktop : ActivityInfoViewBase
    {
        protected override float ViewWidth => 447;
    }
}
