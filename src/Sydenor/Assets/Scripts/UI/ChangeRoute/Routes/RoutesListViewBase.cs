/*
 * Shows routes as a grid inside a single-section list view, packing as many cards across each row
 * as fit. The view is its own data source. UpdateView copies the route list and reloads,
 * GetRowCount splits the routes into rows of columnCount, and GetItem reuses a recycled row,
 * resizes it to columnCount cards and fills or hides each card. columnCount is recomputed from
 * Width whenever the section count is asked for, and LayoutChildren reloads when a resize changes
 * it. Subclasses pick the card type and size, and the controller added in Awake supplies the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Info;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.ChangeRoute.Routes
{
    public abstract class RoutesListViewBase : UIListView, IListViewDataSource
    {
        // ==========================================================
        #region Constants

        private const string ItemRecycleId = "RecycleId";

        /// <summary>
        /// Horizontal gap between cards in a row.
        /// </summary>
        protected const int HorizontalSpace = 24;

        /// <summary>
        /// Gap added below each row, so a row is card height plus 24.
        /// </summary>
        protected const int VerticalSpace = 24;
        #endregion
        
        // ==========================================================
        #region Public properties

        public RoutesListViewController Controller { get; private set; }
        
        /// <summary>
        /// Receives the clicked route's Id, not its index in the grid.
        /// </summary>
        public Action<int> RouteSelected { get; set; }
        
        public UnitSystem UnitSystem { get; set; }
        
        #endregion
        
        // ==========================================================
        #region Private variables

        private List<RouteInfoData> routes;
        
        /// <summary>
        /// Column count last used to build rows; LayoutChildren compares it with the width-based
        /// count to detect a resize.
        /// </summary>
        private int columnCount;

        private UIWaitingIndicatorView waitingIndicator;

        /// <summary>
        /// A single label serves both the "no routes" and the "enter 3 or more characters"
        /// messages, so each Show method resets its text.
        /// </summary>
        private UILabel infoLabel;
        #endregion
        

        // ==========================================================
        #region Lifecycle

        protected override void Awake()
        {
            base.Awake();
            // The controller is added here so that it finds this view through GetComponent in its
            // own Awake.
            Controller = AddComponent<RoutesListViewController>();
        }
        
        protected override void Initialize()
        {
            base.Initialize();
            UnitSystem = UnitSystem.Metric;

            DataSource = this;
            // Reads the current Width so the first reload already knows how many cards fit per
            // row.
            columnCount = GetColumnCount();
            ListViewFactory.SetStyle(this);
            
            infoLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBlack);
            infoLabel.Text = I18n.Route.Get("noRoutesFoundLabel");
            infoLabel.Active = false;
            
            waitingIndicator = Create<UIWaitingIndicatorView>(transform, null);
            // The spinner is tied to this view, so Show and Hide cover the grid area.
            waitingIndicator.SetTarget(this);
        }
        
        #endregion
        
        // ==========================================================
        #region Public methods

        public void ShowWaitingIndicator(bool show)
        {
            if (show)
            {
                waitingIndicator.Show();
                // Hides any message while loading so the spinner and the label never show at once.
                ShowNoRoutesFoundLabel(false);
            }
            else
            {
                waitingIndicator.Hide();
            }
        }

        public void ShowNoRoutesFoundLabel(bool show)
        {
            infoLabel.Text = I18n.Route.Get("noRoutesFoundLabel");
            infoLabel.Active = show;
        }
        
        public void ShowEnter3OrMoreCharactersLabel(bool show)
        {
            infoLabel.Text = I18n.Route.Get("enter3OrMoreCharactersLabel");
            infoLabel.Active = show;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Width changed enough to fit a different number of cards, so rows are rebuilt;
            // ReloadData calls GetSectionCount, which stores the new count.
            if (columnCount != GetColumnCount())
            {
                ReloadData();
            }

            infoLabel.Size = Size;
            infoLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
        }
        
        public void UpdateView(IEnumerable<RouteInfoData> routes)
        {
            // Copies the list so later changes to the caller's sequence don't alter the rows
            // already computed; null means nothing to show.
            this.routes = routes != null ? new List<RouteInfoData>(routes) : null;
            ReloadData();
            // New results start from the first row, and the spinner is cleared because data has
            // arrived.
            ScrollToTop(false);
            ShowWaitingIndicator(false);
        }
        
        public int GetSectionCount(UIListView listView)
        {
            columnCount = GetColumnCount();
            return 1;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            // Rows are rounded up so a partial last row still shows. For example, 7 routes in 3
            // columns give ceil(2.33) = 3 rows.
            return routes == null
                ? 0
                : (int) Math.Ceiling((float) routes.Count / columnCount);
        }
        
        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            // A recycled row may have been built for a different column count, so its card count
            // is corrected below.
            var item = GetRecycledItem(ItemRecycleId) as RouteViewsListViewItem;

            if (item == null)
            {
                item = Create<RouteViewsListViewItem>();
                item.RecycleId = ItemRecycleId;
                item.AutoDestroy = true;
                item.Space = HorizontalSpace;
            }

            // Missing cards are created at the subclass's card size until the row holds
            // columnCount.
            while (item.Count < columnCount)
            {
                var routeView = GetRouteView();
                routeView.Size = new Vector2(RouteViewWidth, RouteViewHeight);
                item.Add(routeView);
                item.NeedsLayoutChildren = true;
            }

            while (item.Count > columnCount)
            {
                var routeView = item.GetLast();
                // Extra cards are destroyed as well as removed, since Remove only drops them from
                // the row's list.
                Destroy(routeView.gameObject);
                item.Remove(routeView);
                item.NeedsLayoutChildren = true;
            }

            for (var i = 0; i < columnCount; i++)
            {
                // Cards map to routes row by row. With 3 columns, row 2 shows routes 6, 7 and 8;
                // with only 7 routes, cards 1 and 2 are hidden instead of removed, so every row
                // keeps the same width.
                var index = row * columnCount + i;
                var routeView = item.Get(i);

                if (index < routes.Count)
                {
                    routeView.Hidden = false;
                    SetRouteViewData(routeView, routes[index]);
                }
                else
                {
                    routeView.Hidden = true;
                }
            }

            return item;
        }
        
        public void UpdateItem(UIListView listView, int section, int row)
        {
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            // Desktop rows are 188 + 24 = 212 tall and mobile rows 150 + 24 = 174.
            return RouteViewHeight + VerticalSpace;
        }
        
        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            // The list has no section header, and GetHeaderHeight reports zero to match.
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0;
        }
        
        public int GetColumnCount()
        {
            // The 12 is extra per-card slack on top of the card width, and at least one column is
            // always used. For example, Width 1000 on desktop gives 1000 / 296 = 3.37, so 3
            // columns; Width 150 on mobile gives 0, raised to 1.
            return Mathf.Max((int) (Width / (RouteViewWidth + 12f)), 1);
        }
     
        #endregion

        // ==========================================================
        #region Private methods

        protected abstract RouteViewBase GetRouteView();
        
        private void SetRouteViewData(RouteViewBase routeView, RouteInfoData route)
        {
            // Recycled cards still carry the previous route's click handler, so it is removed
            // before the new route's Id is bound.
            routeView.OnClick.RemoveAllListeners();
            routeView.OnClick.AddListener(() => RouteSelected?.Invoke(route.Id));
            
            routeView.SetName(route.Name);
            routeView.SetLength(route.Length, UnitSystem);
            routeView.SetAverageSlope(route.AvgSlope);
            routeView.SetMaxSlope(route.MaxSlope);
            routeView.SetProfile(route.Profile);
            routeView.SetBackground(route.VideoScreen);
            routeView.SetFlag(route.CountryCode);
            routeView.SetClimb(route.Upclimb, UnitSystem);
            var quality = MaxVideoQuality(route);
            routeView.SetVideoQuality(quality);
            routeView.SetRating(route.Rating);
            routeView.SetARFlag(route.IsAr);
        }

        private static int MaxVideoQuality(RouteInfoData route)
        {
            // Routes without video report quality 0; otherwise the highest quality among their
            // videos sets the badge.
            return !route.HasVideo
                ? 0
                : route.Videos.Max(v => v.Quality);
        }

        #endregion

        // ==========================================================
        #region Public properties

        public virtual int RouteViewWidth { get; } = 284;

        public virtual int RouteViewHeight { get; } = 188;
        #endregion
    }
}
