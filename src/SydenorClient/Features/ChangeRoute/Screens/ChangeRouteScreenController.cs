/*
 * Connects the route-change screen's views to the category and route-list controllers, and records
 * each user action in a ChangeRouteScreenAnalytics instance. Most public methods forward to
 * RouteListController and then log to Analytics. The two controller properties are set by the
 * screen's Initialize, and the screen reference is resolved only in Start, so SearchRoutesFinished
 * and SelectRoute depend on Start having run.
 */
using Caliburn.Micro;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.Route.Messages;
using Sydenor.UI.ChangeRoute.Categories;
using Sydenor.UI.ChangeRoute.Routes;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.ChangeRoute
{
	public class ChangeRouteScreenController : BaseScreenController
	{
		public CategoriesViewController CategoriesController { get; set; }
        public RoutesListViewController RouteListController { get; set; }
        public ChangeRouteScreenAnalytics Analytics { get; private set; } = new ChangeRouteScreenAnalytics();
		
		/// <summary>
		/// Evaluated on every access, so it throws if CategoriesController has not been assigned
		/// yet.
		/// </summary>
		public int SelectedCategoryId => CategoriesController.SelectedCategoryId;
		
		private ChangeRouteScreenBase screen;

        protected override void Awake()
		{
		    base.Awake();

	        SetCrashHandlerScreenName("route_selection");
		}

		protected override void Start()
		{
		    base.Start();

		    screen = this.GetScreen<ChangeRouteScreenBase>();
		}

        public void SelectFirstCategory()
        {
            CategoriesController.SelectFirstCategory();
            
            LoadRoutes();
        }

		public void LoadRoutes()
		{
		    LoadRoutes(SelectedCategoryId);
		}

		public void LoadRoutes(int categoryId)
		{
		    RouteListController.LoadRoutes(categoryId);
		    Analytics.Category(categoryId);
        }
		
		public void ClearRoutes()
		{
		    // Passes -1 in place of a real category id, and logs the clear apart from category
		    // loads.
		    RouteListController.LoadRoutes(-1);
		    Analytics.ClearRoutes();
		}

		public void SearchRoutes(string text)
		{
		    RouteListController.SearchRoutes(text);
		    Analytics.SearchRoutesClick();
        }

		public void SearchRoutesFinished()
		{
		    // Runs when the route-list controller finishes a search; the no-routes label shows
		    // only when the count is 0.
		    screen.RouteListView.ShowNoRoutesFoundLabel(RouteListController.RoutesCount == 0);
		}

        public void ChangeRouteOrder(RouteOrder order)
		{
		    RouteListController.ChangeRouteOrder(order);
		    Analytics.OrderClick();
        }
		
		public void ChangeRouteOrderType(RouteOrderType orderType)
		{
		    RouteListController.ChangeRouteOrderType(orderType);
		    Analytics.OrderClick();
		    Analytics.OrderType(orderType);
        }
		
		public void SelectRoute(int routeId)
		{
		    // Publishes the chosen route through the messenger on the UI thread, then sends
		    // analytics and closes the screen.
		    messenger.PublishOnUIThread(new RouteSelectedMessage(routeId, null, RouteSelectionContext.DashboardRoute));
            Analytics.Send();
            
            screen.Close();
        }
	}
}
