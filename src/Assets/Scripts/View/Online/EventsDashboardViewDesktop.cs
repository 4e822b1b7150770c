/*
 * Two layouts of the events dashboard panel, both built on a shared base class. The desktop layout
 * takes half of its parent's width and stacks the detail, route, titles, filter and list views at
 * fixed pixel offsets, with a create-event button below the list. The mobile layout fills its
 * parent and pins a round plus button to the list's corner. The desktop layout also lays a
 * transparent button over the titles pager so keyboard navigation can select it; while it is
 * selected, the left and right arrow keys page the lists. Navigation is rebuilt when the list page
 * or the visible rows change.
 */
using System;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using Sydenor.UI.ChangeRoute.Filter;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using EventData = Sydenor.Backend.Event.EventData;
using EventOrder = Sydenor.UI.Dashboard.Event.EventOrder;
using EventOrderType = Sydenor.UI.Dashboard.Event.EventOrderType;
using EventDataExtension = Sydenor.Backend.Event.EventDataExtension;

namespace Sydenor.UI.Dashboard.Event
{
    public class EventsDashboardViewDesktop : EventsDashboardViewBase
    {
        /// <summary>
        /// Casts the dashboard controller's view with `as`, so this is null when that view is not a
        /// DashboardScreenDesktop; the uses below assume the desktop screen.
        /// </summary>
        private DashboardScreenDesktop Screen => Controller.DashboardController.View as DashboardScreenDesktop;
        
        public UIButton TitleInvisibleButton { get; private set; }

        /// <summary>
        /// The last page index seen from ListsPageView; it lets the value-changed listener tell a
        /// real page switch apart from other value changes.
        /// </summary>
        private int currentPage;
        /// <summary>
        /// Set to Time.time on each arrow-key page turn; nothing in this class reads it.
        /// </summary>
        protected double lastInputTime;

        protected override void Start()
        {
            base.Start();
            // All three lists share one handler, so scrolling any of them can trigger a navigation
            // refresh.
            CurrentEventsList.OnVisibleItemsChanged.AddListener(OnVisibleRaceItemsChanged);
            MyEventsList.OnVisibleItemsChanged.AddListener(OnVisibleRaceItemsChanged);
            UpcomingEventsList.OnVisibleItemsChanged.AddListener(OnVisibleRaceItemsChanged);
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Both detail views get a size of 447x224 here; LayoutChildren only positions them.
            EventDetailView = UIRect.Create<EventDetailViewDesktop>(transform, "EventDetailView");
            EventDetailView.Size = new Vector2(447f, 224f);
            EventDetailView.DashboardController = Controller;

            RouteDetailView = UIRect.Create<OnlineRaceRouteDetailViewBase>(transform, "RouteDetailView");
            RouteDetailView.Size = new Vector2(447f, 224f);

            TitleInvisibleButton = UIRect.Create<UIButton>(transform, "TitleInvisibleButton");
            TitleInvisibleButton.BackgroundColor = Colors.Clear;
            // With raycasts off, pointer clicks pass through to the pager underneath, so the
            // button acts only as a navigation target.
            TitleInvisibleButton.RaycastTarget = false;

            // UpdateNavigation runs only when CurrentPage differs from the last page seen, not on
            // every value change.
            ListsPageView.OnValueChanged.AddListener(v => {
                if (currentPage != ListsPageView.CurrentPage) {
                    Screen.UpdateNavigation();
                    currentPage = ListsPageView.CurrentPage;
                }
            });
            
            CreateEventButton = ButtonFactory.CreateBlue(transform, I18n.Dashboard.Get("eventCreateEventButton"));
            CreateEventButton.name = "CreateEventButton";
            CreateEventButton.OnClick.AddListener(Controller.CreateEvent);
        }
        
        protected override void Update()
        {
            base.Update();
            CheckPagerNavigation();
        }

        /// <summary>
        /// Called every frame from Update. The arrows page backward or forward only while the
        /// navigation's selected rect is the invisible title button. The two keys are checked
        /// independently, so pressing both in one frame goes back and then forward.
        /// </summary>
        protected virtual void CheckPagerNavigation()
        {
            if (Screen.Navigation.Selected?.Rect == TitleInvisibleButton) {
                if (Input.GetKeyDown(KeyCode.LeftArrow)) {
                    lastInputTime = Time.time;
                    ShowPreviousPage();
                }
                if (Input.GetKeyDown(KeyCode.RightArrow)) {
                    lastInputTime = Time.time;
                    ShowNextPage();
                }
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Half the parent's width at full height; for example, a 1920x1080 parent gives
            // 960x1080.
            Size = new Vector2(ParentSize.x / 2f, ParentSize.y);
            Layout(0.5f, 0f, 0, 0, 0, 0, 0, 0);

            EventDetailView.Layout(.5f, .5f, 1, 1, 0, 0, 20, 70);
            RouteDetailView.Layout(.5f, .5f, 1, 0, 0, 0, 20, 20);
            
            TitlesPageView.Layout(.5f, .5f, 0, 0, 20, 0, 0, 518);
            FilterView.Layout(.5f, .5f, 0, 0, 20, 0, 0, 438);
            ListsPageView.Layout(.5f, .5f, 0, 0, 20, 0, 0, 358);

            // Must follow TitlesPageView.Layout so that the button copies the pager's final size
            // and position.
            TitleInvisibleButton.Size = TitlesPageView.Size;
            TitleInvisibleButton.Position = TitlesPageView.Position;
            // A radius of half the shorter side gives a pill shape; a 400x40 button gets a radius
            // of 20 on every corner.
            TitleInvisibleButton.CornerRadius = Vector4.one * Math.Min(TitleInvisibleButton.Width, TitleInvisibleButton.Height) * 0.5f;
            
            // The button may already be destroyed, in which case positioning is skipped. Otherwise
            // Center aligns it with the list, and setting Top afterwards moves it to 10 units
            // below the list while keeping the horizontal alignment.
            if (!CreateEventButton.IsDestroyed()){
                CreateEventButton.Center = ListsPageView.Center;
                CreateEventButton.Top = ListsPageView.Bottom + 10f;
            }
        }
        
        private void OnVisibleRaceItemsChanged()
        {
            // Refreshes only when this view is the screen's current view, so lists in a panel that
            // is not current do not rebuild navigation.
            if (Screen.CurrentView == transform) {
                Screen.UpdateNavigation();
            }
        }
    }

    public class OnlineRacesDashboardViewMobile : EventsDashboardViewBase
    {
        protected override void Initialize()
        {
            base.Initialize();
            
            // Fixed height of 240 with only two corners rounded; MaskChildren clips the rows to
            // that rounded shape.
            ListsPageView.Height = 240f;
            ListsPageView.CornerRadius = new Vector4(0, 0, 16f, 16f);
            ListsPageView.MaskChildren = true;

            EventDetailView = UIRect.Create<OnlineRaceDetailViewMobile>(transform);
            EventDetailView.DashboardController = Controller;
            EventDetailView.Size = new Vector2(447f, 150f);
            
            RouteDetailView = UIRect.Create<OnlineRaceRouteDetailViewMobile>(transform);
            RouteDetailView.Size = new Vector2(447f, 150f);

            // An icon-only round button with no text label.
            CreateEventButton = ButtonFactory.CreateBlue(transform, null, icon: Resources.Load<Sprite>("Images/Icons/icon-plus"), style: ButtonStyle.Round);
            CreateEventButton.OnClick.AddListener(Controller.CreateEvent);
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            Size = ParentSize;

            // 66x66 with a radius of 33 makes a circle, and the icon is 33x33 and centered.
            CreateEventButton.Size = new Vector2(66, 66);
            CreateEventButton.SetCornerRadius(CreateEventButton.Width / 2f);
            
            CreateEventButton.Image.Size = new Vector2(CreateEventButton.Width / 2f, CreateEventButton.Height / 2f);
            CreateEventButton.Image.Layout(.5f, .5f, 0.5f, 0.5f, 0, 0, 0, 0);
            
            EventDetailView.Layout(.5f, .5f, 1, .5f, 0, 0, 20, 158);
            RouteDetailView.Layout(.5f, .5f, 1, .5f, 0, 182, 20, 0);
            TitlesPageView.Layout(.5f, .5f, 0, .5f, 20, 0, 0, 266);
            ListsPageView.Layout(.5f, .5f, 0, .5f, 20, 92, 0, 0);
            FilterView.Layout(.5f, .5f, 0, .5f, 20, 0, 0, 186);

            // Centered on the list's bottom-right corner, so the button overhangs that corner by
            // 33 units in each direction.
            CreateEventButton.CenterX = ListsPageView.Right;
            CreateEventButton.CenterY = ListsPageView.Bottom;
        }
    }
}
