/*
 * Rating view at 447 by 186 with the default 40-pixel stars.
 */
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public class ActivityRatingViewDesktop : ActivityRatingViewBase
    {
        protected override Vector2 ViewSize => new Vector2(447, 186);
    }
}
