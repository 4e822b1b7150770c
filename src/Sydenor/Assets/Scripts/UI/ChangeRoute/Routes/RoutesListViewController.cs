/*
 * Feeds the route grid and keeps its sort order, category and search in step. Routes arrive three
 * ways: a category load through RouteManager, an asynchronous name search, or a
 * RoutesInfoRefreshedMessage for the category on screen. Each path stores the list in routes and
 * calls UpdateView, which sorts a copy by the current order type and direction and hands it to the
 * view. categoryId also acts as the mode: -1 means no category, and a search sets -1, so refresh
 * messages for a real category stop matching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.ChangeRoute.Routes
{
    public class RoutesListViewController : ViewController,
        IHandle<RoutesInfoRefreshedMessage>
    {
        // ==========================================================
        #region Constants

        private const int RouteSearchMinimumLength = 3;
        #endregion

        // ==========================================================
        #region Public properties

        public Action FindRoutesFinishedAction { get; set; }

        /// <summary>
        /// Counts the unsorted routes held here; it is 0 before anything loads or when the category
        /// is -1.
        /// </summary>
        public int RoutesCount => routes?.Count ?? 0;

        #endregion

        // ==========================================================
        #region Private variables

        private int categoryId = -1;

        private RouteOrderType routeOrderType = RouteOrderType.Name;

        private RoutesListViewBase view;

        private RouteManager routeManager;

        private UserData user;

        private RouteOrder routeOrder;

        private string searchKey;

        /// <summary>
        /// The search still in flight, if any; a new search starts only when this is null or
        /// completed.
        /// </summary>
        private Task<IReadOnlyList<RouteInfoData>> searchTask;

        private IReadOnlyList<RouteInfoData> routes;
        #endregion

        // ==========================================================
        #region Lifecycle

        protected override void Awake()
        {
            base.Awake();
            // The view must already be on the same GameObject; the list view adds this controller
            // in its own Awake, so it is there.
            view = GetComponent<RoutesListViewBase>();
            routeManager = IoC.Get<RouteManager>();
            user = IoC.Get<IUserManager>().GetUser();
        }

        protected override void Start()
        {
            base.Start();
            view.UnitSystem = user.UnitSystem;
            // Shows an empty grid at first, since routes is still null.
            UpdateView();
        }
        #endregion

        // ==========================================================
        #region Public methods

        public void ChangeRouteOrder(RouteOrder order)
        {
            // Picking the current order again returns early and skips a reload and scroll to top.
            if (routeOrder == order)
            {
                return;
            }

            routeOrder = order;
            UpdateView();
        }

        public void ChangeRouteOrderType(RouteOrderType orderType)
        {
            if (routeOrderType == orderType)
            {
                return;
            }

            routeOrderType = orderType;
            UpdateView();
        }

        public void LoadRoutes(int categoryId)
        {
            // The spinner stays up until UpdateView reaches the view, which hides it.
            view.ShowWaitingIndicator(true);
            
            this.categoryId = categoryId;

            if (categoryId != -1)
            {
                var routes = routeManager.GetRoutesInfo(categoryId, out var isRoutesRequested);
                // Nothing is cached yet but a request is out, so this returns with the spinner
                // still showing; the matching RoutesInfoRefreshedMessage later loads the list.
                if (routes.Count == 0 && isRoutesRequested)
                {
                    return;
                }

                LoadRoutes(routes);
            }
            else
            {
                // Category -1 clears the grid.
                LoadRoutes(null);
            }
        }

        private void LoadRoutes(IReadOnlyList<RouteInfoData> routes)
        {
            this.routes = routes;
            UpdateView();
        }
        
        public void SearchRoutes(string routeName)
        {
            // Short input clears the grid and shows the hint instead of searching. For example,
            // "ab" has length 2 < 3.
            if (string.IsNullOrEmpty(routeName) || routeName.Length < RouteSearchMinimumLength)
            {
                view.UpdateView(null);
                view.ShowEnter3OrMoreCharactersLabel(true);
                return;
            }

            view.ShowEnter3OrMoreCharactersLabel(false);
            view.ShowWaitingIndicator(true);
            
            // The search runs on its own and this method returns at once.
            SearchRoutesAsync(routeName);
        }
        
        private async Task SearchRoutesAsync(string routeName)
        {
            if (routeName == null || routeName.Length < RouteSearchMinimumLength)
            {
                return;
            }

            // searchKey is stored before the busy check, so typing during a search still records
            // the newest text.
            searchKey = routeName;
            categoryId = -1;

            // Only one search runs at a time. A call made while one is running just updates
            // searchKey, and the running search repeats the query once it finishes.
            if (searchTask == null || searchTask.IsCompleted)
            {
                searchTask = routeManager.SearchRoutes(new RouteSearchFilter { Name = routeName, ArFirst = true });
                routes = await searchTask;
                // The view may be destroyed while awaiting, so results are dropped then.
                if (view.IsDestroyed())
                {
                    return;
                }

                UpdateView();
                
                // If the text changed during the search, the newest text is searched next, so the
                // final grid matches the last input.
                if (!routeName.Equals(searchKey))
                {
                    SearchRoutes(searchKey);
                }
                
            }

            // This also fires when the call only updated searchKey because another search was
            // still running.
            FindRoutesFinishedAction?.Invoke();
        }
        #endregion

        // ==========================================================
        #region Handlers

        public void Handle(RoutesInfoRefreshedMessage message)
        {
            // Ignores refreshes for other categories, and for any category once a search has set
            // categoryId to -1.
            if (categoryId != message.CategoryId)
            {
                return;
            }

            LoadRoutes(message.RoutesInfo);
        }
        #endregion

        // ==========================================================
        #region Private methods

        private void UpdateView()
        {
            if (view.IsDestroyed())
            {
                return;
            }
            // GetSortedRoutes is lazy, so the sort runs here when ToList materializes it.
            view.UpdateView(GetSortedRoutes()?.ToList());
        }

        /// <summary>
        /// Returns null when no routes are loaded, which clears the grid.
        /// </summary>
        private IEnumerable<RouteInfoData> GetSortedRoutes()
        {
            if (routes == null)
            {
                return null;
            }

            switch (routeOrderType)
            {
                case RouteOrderType.Default:
                    return routes;
                case RouteOrderType.Name:
                    return routeOrder == RouteOrder.Ascending
                        ? routes.OrderBy(r => r.Name)
                        : routes.OrderByDescending(r => r.Name);
                case RouteOrderType.Distance:
                    return routeOrder == RouteOrder.Ascending
                        ? routes.OrderBy(r => r.Length)
                        : routes.OrderByDescending(r => r.Length);
                // Ascending puts the highest Rating first and descending the lowest first. In
                // both, equal ratings go by higher RatingCount first.
                case RouteOrderType.Rating:
                    return routeOrder == RouteOrder.Ascending
                        ? routes.OrderByDescending(r => r.Rating).ThenByDescending(r => r.RatingCount)
                        : routes.OrderBy(r => r.Rating).ThenByDescending(r => r.RatingCount);
                case RouteOrderType.AverageGrade:
                    return routeOrder == RouteOrder.Ascending
                        ? routes.OrderBy(r => r.AvgSlope)
                        : routes.OrderByDescending(r => r.AvgSlope);
                case RouteOrderType.MaxGrade:
                    return routeOrder == RouteOrder.Ascending
                        ? routes.OrderBy(r => r.MaxSlope)
                        : routes.OrderByDescending(r => r.MaxSlope);
                default:
                    // Unknown order types keep the source order, the same as Default.
                    return routes;
            }
        }
        #endregion
    }
}
