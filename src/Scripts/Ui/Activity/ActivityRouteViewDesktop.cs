/*
 * Route card at 447 by 491, with pictures.
 */
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public class ActivityRouteViewDesktop : ActivityRouteViewBase
    {
        protected override Vector2 ViewSize => new Vector2(447, 491);
    }
}
