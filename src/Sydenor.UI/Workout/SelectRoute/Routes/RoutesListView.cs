/*
 * Displays routes as a grid inside a one-section list view. Each list row is a
 * RouteViewsListViewItem holding as many RouteView cells as fit across the width. The view is its
 * own data source, and it pins a single RoutesFilterHeader as the section header. UpdateView
 * receives routes from the companion RoutesListViewController: null shows an error panel, an empty
 * list shows a no-data panel, and anything else is copied, sorted and drawn. Search and retry
 * input from the header and the error panel goes back to the controller.
 */
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using Sydenor.Backend.Route.Info;
using Sydenor.UI.Workout.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace Sydenor.UI.Workout.SelectRoute.Routes
{
    public class RoutesListView : UIListView, IListViewDataSource
    {
        /// <summary>
        /// Every row uses the same recycle id, so any recycled row can be refitted to the current
        /// column count.
        /// </summary>
        private const string ItemRecycleId = "RecycleId";

        private const int HorizontalSpace = 24;
        private const int VerticalSpace = 24;
        /// <summary>
        /// Height reserved for the filter header, which also hosts the error and no-data panels.
        /// </summary>
        private const int HeaderHeight = 504;
        private const int SideInset = 160;

        private List<RouteInfoData> routes;
        private RoutesFilterHeader filterHeader;
        private ErrorView errorView;
        private NoDataView noDataView;
        /// <summary>
        /// Stays 0 until the first UpdateView; while it is 0, GetSectionCount reports no sections,
        /// so nothing divides by it.
        /// </summary>
        private int columnCount = 0;

        public RoutesListViewController Controller { get; private set; }
        public Action<RouteInfoData> RouteSelected { get; set; }
        public Action CloseButtonClicked { get; set; }
        public PeldaRia.Utils.Units.UnitSystem UnitSystem { get; set; }

        protected override void Awake()
        {
            base.Awake();
            // The controller is added in Awake so that Initialize can bind the header's search
            // delegates to it.
            Controller = this.AddComponent<RoutesListViewController>();

        }

        protected override void Initialize()
        {
            base.Initialize();

            ListViewFactory.SetStyle(this);
            UnitSystem = PeldaRia.Utils.Units.UnitSystem.Metric;
            DataSource = this;

            // The header is created once and returned for every GetHeader call.
            filterHeader = UIView.Create<RoutesFilterHeader>();
            filterHeader.CloseButtonClicked = OnCloseButtonClick;
            filterHeader.SearchEnterPressed = Controller.HeaderSearchEnterPressed;
            filterHeader.SearchTextChanged = Controller.HeaderSearchTextChanged;
        }



        public void UpdateView(IReadOnlyList<RouteInfoData> routes)
        {
            // Column count is recomputed on each update, so a width change takes effect on the
            // next data load.
            columnCount = GetRouteColumnCount();

            if (routes == null)
            {
                this.routes = null;
                ShowError();
            }
            else if (routes.Count == 0)
            {
                this.routes = new List<RouteInfoData>();
                ShowNoData();
            }
            else
            {
                // Copies the incoming read-only list before sorting, so the caller's list is left
                // in its order.
                this.routes = new List<RouteInfoData>(routes);
                SortRoutes(this.routes);
                HideEmptyState();
            }

            // Rebuilds the rows for the new data and jumps to the top without animation.
            ReloadData();
            ScrollToTop(false);
            LayoutChildrenIfNeeded();
        }

        private void ShowError()
        {
            // Keeps a single error panel when errors repeat.
            if (errorView != null)
            {
                return;
            }
            HideEmptyState();
            // Parented to the header so the panel scrolls with it and sits below it.
            errorView = UIView.Create<ErrorView>(filterHeader.transform);
            // Retry asks the controller to reload or search again and removes the panel straight
            // away.
            errorView.SetButtonAction(() =>
            {
                Controller.Retry();
                HideEmptyState();
            });
            errorView.TrimSize();
            NeedsLayoutChildren = true;
        }

        private void ShowNoData()
        {
            if (noDataView != null)
            {
                return;
            }
            HideEmptyState();
            noDataView = UIView.Create<NoDataView>(filterHeader.transform);
            noDataView.SetLabel(I18n.Workout.Get("noRoutesToDisplay"));
            noDataView.TrimSize();
            NeedsLayoutChildren = true;
        }

        private void HideEmptyState()
        {
            if (errorView != null)
            {
                Destroy(errorView.gameObject);
                errorView = null;
            }
            if (noDataView != null)
            {
                Destroy(noDataView.gameObject);
                noDataView = null;
            }

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Fits columns into the width minus both 160 insets, e.g. a width of 1920 gives (1600 +
        /// 24) / 406 = 4 columns; a result below 1 is raised to 1.
        /// </summary>
        public int GetRouteColumnCount()
        {
            int columnCount = Mathf.RoundToInt((Width - 320 + HorizontalSpace) / (406f));
            return Mathf.Max(1, columnCount);
        }

        /// <summary>
        /// Splits the inner width after the gaps between columns, e.g. 1600 wide with 4 columns
        /// gives (1600 - 72) / 4 = 382.
        /// </summary>
        private float GetRouteViewWidth(int columnCount)
        {
            return (Width - 320 - (columnCount - 1) * HorizontalSpace) / columnCount;
        }




        #region IListViewDataSource

        public int GetSectionCount(UIListView listView)
        {
            if (columnCount == 0)
            {
                return 0;
            }

            return 1;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            if (routes == null)
            {
                return 0;
            }

            // Rounds up so a partial last row is kept, e.g. 7 routes in 4 columns give 2 rows.
            return (int)Math.Ceiling(((float)routes.Count) / columnCount);
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            // Reuses a row when the list offers one, and creates one otherwise.
            RouteViewsListViewItem item = GetRecycledItem(ItemRecycleId) as RouteViewsListViewItem;
            if (item == null)
            {
                item = UIView.Create<RouteViewsListViewItem>();
                item.RecycleId = ItemRecycleId;
                item.AutoDestroy = true;
                item.Space = HorizontalSpace;
            }


            // A recycled row may have been built for another column count, so cells are added or
            // destroyed until it matches.
            while (item.Count < columnCount)
            {
                RouteView cellItem = UIView.Create<RouteView>(transform, "RouteView");
                item.Add(cellItem);
                item.NeedsLayoutChildren = true;
            }

            while (item.Count > columnCount)
            {
                RouteView cellItem = item.GetLast();
                Destroy(cellItem.gameObject);
                item.Remove(cellItem);
                item.NeedsLayoutChildren = true;
            }

            float width = GetRouteViewWidth(columnCount);

            for (int i = 0; i < columnCount; i++)
            {
                // Row-major index, e.g. row 1 of 4 columns covers routes 4 to 7; with 7 routes the
                // fourth cell is hidden.
                int index = row * columnCount + i;
                RouteView cellItem = item.Get(i);

                cellItem.Width = width;

                if (this.routes != null)
                {
                    if (index < routes.Count)
                    {
                        cellItem.Hidden = false;
                        SetRouteViewData(
                            cellItem,
                            routes[index],
                            index);
                    }
                    else
                    {
                        cellItem.Hidden = true;
                    }
                }
            }

            return item;
        }

        public void UpdateItem(UIListView listView, int section, int row)
        {
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            // Each row takes a fixed 305 for the cells plus 24 of vertical gap.
            return 305 + VerticalSpace;
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            // The header is owned here and reused, so the list must not destroy it.
            autoDestroy = false;
            return filterHeader;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return HeaderHeight;
        }
        #endregion

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Panels are centred on the header's width and placed 20 below its height.
            if (errorView != null)
            {
                errorView.CenterX = filterHeader.Width / 2;
                errorView.Top = filterHeader.Height + 20;
            }
            if (noDataView != null)
            {
                noDataView.CenterX = filterHeader.Width / 2;
                noDataView.Top = filterHeader.Height + 20;
            }
        }

        private void SetRouteViewData(
        RouteView routeView,
        RouteInfoData route,
        int index)
        {
            // Cells are recycled, so the previous route's click handler is cleared first; null
            // placeholder routes get no handler.
            routeView.OnClick.RemoveAllListeners();
            if (route != null)
            {
                routeView.OnClick.AddListener(() =>
                {
                    RouteSelected?.Invoke(route);
                });
            }
            routeView.Set(route, UnitSystem, index);
        }

        private void OnCloseButtonClick()
        {
            CloseButtonClicked?.Invoke();
        }

        /// <summary>
        /// Sorts by rating, highest first, then by rating count, highest first, then by name, A to
        /// Z; null entries, such as loading placeholders, go last.
        /// </summary>
        private static void SortRoutes(List<RouteInfoData> routes)
        {
            if (routes == null)
            {
                return;
            }
            routes.Sort((RouteInfoData r1, RouteInfoData r2) =>
            {
                if (r1 == null && r2 == null)
                {
                    return 0;
                }
                if (r1 == null)
                {
                    return 1;
                }
                if (r2 == null)
                {
                    return -1;
                }

                int compare = r2.Rating.CompareTo(r1.Rating);
                if (compare == 0)
                {
                    compare = r2.RatingCount.CompareTo(r1.RatingCount);
                }
                if (compare == 0)
                {
                    compare = r1.Name.CompareTo(r2.Name);
                }
                return compare;
            });
        }
    }
}
