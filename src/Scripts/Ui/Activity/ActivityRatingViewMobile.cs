/*
 * Rating view at 340 by 150 with the default 40-pixel stars.
 */
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public class ActivityRatingViewMobile : ActivityRatingViewBase
    {
        protected override Vector2 ViewSize => new Vector2(340, 150);
    }
}
