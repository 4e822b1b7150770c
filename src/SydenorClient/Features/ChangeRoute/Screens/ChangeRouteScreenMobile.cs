/*
 * Mobile variant of the route-change screen, with a 15 px vertical gap and the mobile route list
 * view.
 */
using Sydenor.UI.ChangeRoute.Routes;

namespace Sydenor.UI.ChangeRoute
{
	public class ChangeRouteScreenMobile : ChangeRouteScreenBase
	{
		protected override int VerticalSpace { get; } = 15;
		
		protected override RoutesListViewBase GetRouteListView()
		{
		    return Create<RoutesListViewMobile>(transform, "RouteListView");
        }
	}
}
