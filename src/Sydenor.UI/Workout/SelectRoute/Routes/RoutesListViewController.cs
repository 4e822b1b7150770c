/*
 * Supplies RoutesListView with route data for one fixed category, either from the route manager's
 * cache or from a name search. Typed text is debounced: a change resets a half-second timer, and
 * Update starts a search once the text has at least 3 characters, the timer has run out and no
 * search is running. Shorter text reloads the category list instead. A refreshed-routes message
 * updates the cache and redraws only while no search text is active. Every result passes through
 * UpdateView, which keeps only AR routes before handing them to the view.
 */
using Caliburn.Micro;
using PeldaRia.UI.Controller;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectRoute.Routes
{
    public class RoutesListViewController : ViewController, IHandle<RoutesInfoRefreshedMessage>
    {
        /// <summary>
        /// Category whose routes are shown and whose refresh messages are handled.
        /// </summary>
        private const int DefaultCategoryId = 36;

        /// <summary>
        /// Debounce delay in seconds, and the text length at which name search takes over from the
        /// category list.
        /// </summary>
        private const float TimeoutDuration = 0.5f;
        private const int RouteSearchMinimumLength = 3;

        private RouteManager routeManager;
        private IReadOnlyList<RouteInfoData> routes;
        private Task<IReadOnlyList<RouteInfoData>> searchTask;
        private string actualText = "";
        private bool textChanged;
        /// <summary>
        /// Counts down in Update; SearchCheck waits for it to reach 0.
        /// </summary>
        private float timeout = TimeoutDuration;
        private CancellationTokenSource searchCts;
        private UserData user;
        private RoutesListView view;
        private IReadOnlyList<RouteInfoData> cachedRoutes;

        public Action SearchRoutesStarted { get; set; }
        public Action SearchRoutesFinnished { get; set; }
        public Action LoadRoutesStarted { get; set; }
        public Action LoadRoutesFinished { get; set; }

        /// <summary>
        /// True only while a search task exists and has not finished.
        /// </summary>
        private bool IsSearching => searchTask != null && !searchTask.IsCompleted;

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<RoutesListView>();

            routeManager = IoC.Get<RouteManager>();
            user = IoC.Get<IUserManager>().GetUser();
        }

        protected override void Start()
        {
            base.Start();

            view.UnitSystem = user.UnitSystem;
        }

        private void Update()
        {
            // Clamped at 0 so the countdown never goes negative while idle.
            timeout = Mathf.Max(0, timeout - Time.deltaTime);
            SearchCheck();
        }

        private void SearchCheck()
        {
            if (!textChanged)
            {
                return;
            }
            if (actualText.Length < RouteSearchMinimumLength)
            {
                return;
            }
            if (IsSearching)
            {
                return;
            }
            if (timeout > 0)
            {
                return;
            }

            textChanged = false;
            SearchRoutes();
        }

        /// <summary>
        /// Enter with the field focused skips the rest of the debounce, so the next Update can
        /// search at once.
        /// </summary>
        public void HeaderSearchEnterPressed(bool isFocused)
        {
            if (isFocused)
            {
                timeout = 0;
            }

        }

        /// <summary>
        /// Identical text is ignored so that focus or refresh events do not restart the timer or
        /// cancel a running search.
        /// </summary>
        public void HeaderSearchTextChanged(string text)
        {
            if (string.Equals(actualText, text))
            {
                return; // no change
            }

            actualText = text;
            textChanged = true;
            // Cancels any running search; a result that still arrives is dropped later by the text
            // check in SearchRoutesAsync.
            CancelSearch();

            // Short text drops back to the category list straight away, without debounce.
            if (actualText.Length < RouteSearchMinimumLength)
            {
                LoadRoutes();
                return;
            }

            timeout = TimeoutDuration;
        }

        public void LoadRoutes()
        {
            bool shouldFetch;
            // Returns the cached list and reports whether a fetch is needed; the fetched data
            // arrives later through the RoutesInfoRefreshedMessage handler.
            cachedRoutes = routeManager.GetRoutesInfo(DefaultCategoryId, out shouldFetch);
            if (shouldFetch)
            {
                int placeholderCount = GetPlaceholderCount();
                // Null entries act as loading placeholders, e.g. 4 columns give 7 of them, filling
                // almost two rows.
                routes = new RouteInfoData[placeholderCount];
                LoadRoutesStarted?.Invoke();
            }
            else
            {
                routes = cachedRoutes;
            }
            UpdateView();
        }

        public void Retry()
        {
            if (actualText.Length >= RouteSearchMinimumLength)
            {
                SearchRoutes();
            }
            else
            {
                LoadRoutes();
            }
        }

        // Filter NonAr routes before assigning to View
        private void UpdateView()
        {
            // When routes is null, null is passed on so the view shows its error panel; null
            // placeholders pass the filter and keep their cells.
            IReadOnlyList<RouteInfoData> filteredRoutes = null;
            if (routes != null)
            {
                filteredRoutes = routes
                    .Where(r => r == null || r.IsAr)
                    .ToList();
            }
            view.UpdateView(filteredRoutes);
        }

        private void SearchRoutes()
        {
            // Starts the search without awaiting it; the running task is tracked through
            // searchTask.
            _ = SearchRoutesAsync();
        }

        private async Task SearchRoutesAsync()
        {
            if (IsSearching)
            {
                return;
            }

            SearchRoutesStarted?.Invoke();
            // Captures the query so the result can be matched against the text once the search
            // completes.
            string searchText = actualText;
            RouteSearchFilter filter = new RouteSearchFilter
            {
                Name = searchText,
                SupportsAr = true
            };
            searchCts = new CancellationTokenSource();
            searchTask = routeManager.SearchRoutes(filter, searchCts.Token);
            IReadOnlyList<RouteInfoData> result = await searchTask;
            searchCts?.Dispose();
            searchCts = null;

            // The component may be destroyed while the search is awaited, so nothing is touched
            // after that.
            if (IsDestroyed)
            {
                return;
            }

            SearchRoutesFinnished?.Invoke();

            // Applies the result only if the text has not changed during the search; otherwise the
            // newer text starts its own search.
            if (string.Equals(searchText, actualText))
            {
                routes = result;
                UpdateView();
            }
        }

        private void CancelSearch()
        {
            searchCts?.Cancel();
        }

        private int GetPlaceholderCount()
        {
            // Enough placeholders to fill almost two rows, e.g. 3 columns give 5.
            return view.GetRouteColumnCount() * 2 - 1;
        }

        #region IHandle
        void IHandle<RoutesInfoRefreshedMessage>.Handle(RoutesInfoRefreshedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }
            if (DefaultCategoryId != message.CategoryId)
            {
                return;
            }

            // While search text is active, a refresh only updates the cache so it does not
            // overwrite the search results.
            if (actualText.Length >= RouteSearchMinimumLength)
            {
                if (message.RoutesInfo != null)
                {
                    cachedRoutes = message.RoutesInfo;
                }
                LoadRoutesFinished?.Invoke();
                return;
            }

            // A failed refresh falls back to a non-empty cache; otherwise routes becomes null and
            // the view shows the error panel.
            if (message.RoutesInfo == null)
            {
                if (cachedRoutes == null || cachedRoutes.Count == 0)
                {
                    routes = null;
                }
                else
                {
                    routes = cachedRoutes;
                }
            }
            else
            {
                cachedRoutes = message.RoutesInfo;
                routes = cachedRoutes;
            }
            LoadRoutesFinished?.Invoke();

            UpdateView();
        }
        #endregion
    }
}
