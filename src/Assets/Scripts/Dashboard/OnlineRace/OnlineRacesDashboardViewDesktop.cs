/*
 * Lays out the desktop online-race dashboard as a half-width panel and lets the arrow keys page
 * the title pager. Initialize builds the detail views, an invisible button over the title pager
 * and the create-race button. LayoutChildren stacks the pager, filter bar and list pages at fixed
 * offsets and copies the pager's bounds onto the invisible button. Update calls
 * CheckPagerNavigation each frame; Left or Right pages only while the screen's navigation has that
 * button selected. Both the list's visible-item changes and page changes ask the desktop screen to
 * rebuild its navigation so focus targets match what is shown.
 */
using System;
using Sydenor.UI.ChangeRoute.Filter;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public class OnlineRacesDashboardViewDesktop : OnlineRacesDashboardViewBase
    {
        /// <summary>
        /// Has no colour and takes no raycasts, so pointer clicks pass through; it serves only as a
        /// navigation focus target sized to the title pager.
        /// </summary>
        public UIButton TitleInvisibleButton { get; private set; }
        
        /// <summary>
        /// Last page seen on ListsPageView, so navigation is rebuilt only when the page really
        /// changes, not on every value change.
        /// </summary>
        int currentPage = 0;
        /// <summary>
        /// Time.time of the most recent arrow-key page change.
        /// </summary>
        protected double lastInputTime = 0;
        
        /// <summary>
        /// Resolves through the dashboard controller on each access; the `as` cast yields null if
        /// the view is not the desktop screen.
        /// </summary>
        DashboardScreenDesktop Screen => Controller.DashboardController.View as DashboardScreenDesktop;

        protected override void Start()
        {
            base.Start();
            // Rows scrolling in or out change what can be focused, but navigation is rebuilt only
            // while this view is the screen's current one.
            CurrentRacesList.OnVisibleItemsChanged.AddListener(() =>
            {
                if (Screen.CurrentView == transform)
                {
                    Screen.UpdateNavigation();
                }
            });
        }

        protected override void Initialize()
        {
            base.Initialize();

            RaceDetailView = Create<OnlineRaceDetailViewDesktop>(transform, "RaceDetailView");
            RaceDetailView.Size = new Vector2(447, 224);
            RaceDetailView.DashboardController = Controller;
            RouteDetailView = Create<OnlineRaceRouteDetailViewBase>(transform, "RouteDetailView");
            RouteDetailView.Size = new Vector2(447, 224);
            
            TitleInvisibleButton = Create<UIButton>(transform, "TitleInvisibleButton");
            TitleInvisibleButton.BackgroundColor = Colors.Clear;
            TitleInvisibleButton.RaycastTarget = false;

            ListsPageView.OnValueChanged.AddListener(v =>
            {
                if (currentPage != ListsPageView.CurrentPage)
                {
                    // Navigation is rebuilt before the stored page is updated; both happen only
                    // when the page number differs from the last one seen.
                    Screen.UpdateNavigation();
                    currentPage = ListsPageView.CurrentPage;
                }
            });

            CreateRaceButton = Factories.ButtonFactory.CreateBlue(transform, I18n.Dashboard.Get("onlineRaceCreateRaceButton"));
            CreateRaceButton.name = "CreateRaceButton";
            CreateRaceButton.OnClick.AddListener(Controller.CreateOnlineRace);
        }

        protected override void Update()
        {
            base.Update();
            
            CheckPagerNavigation();
        }

        protected virtual void CheckPagerNavigation()
        {
            // Arrow keys page the title pager only while the keyboard or controller focus sits on
            // the invisible button covering it.
            if (Screen.Navigation.Selected?.Rect == TitleInvisibleButton)
            {
                if (Input.GetKeyDown(KeyCode.LeftArrow))
                {
                    lastInputTime = Time.time;
                    ShowPreviousPage();
                }
                
                if (Input.GetKeyDown(KeyCode.RightArrow))
                {
                    lastInputTime = Time.time;
                    ShowNextPage();
                }
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The panel takes half the parent's width and its full height, e.g. a 1920×1080 parent
            // gives 960×1080.
            Size = new Vector2(ParentSize.x / 2, ParentSize.y);
            Layout(HorizontalPosition.Center, VerticalPosition.Top, HorizontalPosition.Left, VerticalPosition.Top, 0, 0, 0, 0);

            RaceDetailView.Layout(HorizontalPosition.Center, VerticalPosition.Middle, HorizontalPosition.Right,
                VerticalPosition.Bottom, 0, 0, 20, 70);

            RouteDetailView.Layout(HorizontalPosition.Center, VerticalPosition.Middle, HorizontalPosition.Right,
                VerticalPosition.Top, 0, 0, 20, 20);
            
            // The last offsets 518, 438 and 358 step down by 80, so the title pager, filter bar
            // and list pages sit at fixed intervals.
            TitlesPageView.Layout(HorizontalPosition.Center, VerticalPosition.Middle, HorizontalPosition.Left, VerticalPosition.Top, 20, 0, 0, 518);
            FilterView.Layout(HorizontalPosition.Center, VerticalPosition.Middle, HorizontalPosition.Left, VerticalPosition.Top, 20, 0, 0, 438);
            ListsPageView.Layout(HorizontalPosition.Center, VerticalPosition.Middle, HorizontalPosition.Left, VerticalPosition.Top, 20, 0, 0, 358);

            // Must follow the pager's layout so the invisible button copies its final size and
            // position.
            TitleInvisibleButton.Size = TitlesPageView.Size;
            TitleInvisibleButton.Position = TitlesPageView.Position;
            // A radius of half the shorter side gives a pill shape, e.g. 300×40 gives 20 on every
            // corner.
            TitleInvisibleButton.CornerRadius =
                Vector4.one * Math.Min(TitleInvisibleButton.Width, TitleInvisibleButton.Height) * 0.5f;

            // The button is placed only if it still exists; it is first centred on the list, then
            // its Top is set to the list's Bottom plus 10.
            if (!CreateRaceButton.IsDestroyed())
            {
                CreateRaceButton.Center = ListsPageView.Center;
                CreateRaceButton.Top = ListsPageView.Bottom + 10;
            }
        }
    }
}
