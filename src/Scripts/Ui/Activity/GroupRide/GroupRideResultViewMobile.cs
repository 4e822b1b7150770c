/*
 * Overrides the group ride result view size with 340 by 186.
 */
using UnityEngine;

namespace Sydenor.UI.Activity.GroupRide
{
    public class GroupRideResultViewMobile : GroupRideResultViewBase
    {
        protected override Vector2 ViewSize => new Vector2(340, 186);
    }
}
