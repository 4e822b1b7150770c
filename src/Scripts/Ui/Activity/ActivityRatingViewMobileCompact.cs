/*
 * Rating view at the small mobile size, 214 by 150, with 24-pixel stars.
 */
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public class ActivityRatingViewMobileCompact : ActivityRatingViewBase
    {
        protected override Vector2 ViewSize => new Vector2(214, 150);

        protected override Vector2 StarSize => new Vector2(24, 24);
    }
}
