/*
 * Route card at 214 by 140, without the video picture and profile.
 */
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public class ActivityRouteViewMobileCompact : ActivityRouteViewBase
    {
        protected override Vector2 ViewSize => new Vector2(214, 140);

        protected override bool ShowPictures => false;
    }
}
