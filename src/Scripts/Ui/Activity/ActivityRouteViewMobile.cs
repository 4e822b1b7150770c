/*
 * Route card at 340 by 300, with pictures.
 */
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public class ActivityRouteViewMobile : ActivityRouteViewBase
    {
        protected override Vector2 ViewSize => new Vector2(340, 300);
    }
}
