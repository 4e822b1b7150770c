/*
 * Rating view at the compact size, 214 by 186, with 24-pixel stars.
 */
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public class ActivityRatingViewCompact : ActivityRatingViewBase
    {
        protected override Vector2 ViewSize => new Vector2(214, 186);

        protected override Vector2 StarSize => new Vector2(24, 24);
    }
}
