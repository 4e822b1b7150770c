/*
 * Desktop route grid filled with RouteViewDesktop cards at the base 284×188 size.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;

namespace Sydenor.UI.ChangeRoute.Routes
{
    public class RoutesListViewDesktop : RoutesListViewBase
    {
        protected override RouteViewBase GetRouteView()
        {
            return Create<RouteViewDesktop>();
        }
    }
}
