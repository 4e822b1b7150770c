/*
 * Mobile route grid built from RouteViewMobile cards at 200×150, so GetColumnCount fits more
 * columns into the same width.
 */
using PeldaRia.UI;

namespace Sydenor.UI.ChangeRoute.Routes
{
    public class RoutesListViewMobile : RoutesListViewBase
    {
        protected override RouteViewBase GetRouteView()
        {
            return Create<RouteViewMobile>();
        }

        public override int RouteViewWidth { get; } = 200;

        public override int RouteViewHeight { get; } = 150;
    }
}
