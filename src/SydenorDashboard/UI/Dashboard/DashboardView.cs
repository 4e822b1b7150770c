/*
 * Builds the online-race dashboard views. A base view stacks a title pager over a list pager
 * holding three race lists, with arrow buttons, a filter bar, an action button and a waiting
 * indicator around them. Route detail views add a lap-count label, and the mobile and Apple TV
 * variants remove an inherited child and then adjust the layout after the base layout runs. Arrow
 * clicks and Apple TV horizontal input both reach ShowPreviousPage or ShowNextPage, which move
 * both pagers together and step the controller's race filter, so titles, lists and filter stay in
 * step. Each frame, Update toggles the arrows by the current page and shows the detail views and
 * action button only while the controller has a selected race.
 */
using Sydenor.UI.Common;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public class OnlineRaceRouteDetailViewBase : RouteDetailViewBase
    {
        /// <summary>
        /// Passed to Resources.Load, so it is a path relative to a Resources folder, given without
        /// a file extension.
        /// </summary>
        private const string MultiLapIcon = "Images/Icons/icon-multilap";

        /// <summary>
        /// Protected so derived views can move it after the base layout has placed it.
        /// </summary>
        protected UIImageLabel lapsLabel;

        protected override void Initialize()
        {
            base.Initialize();

            // Created after base.Initialize, so it is added to the view after the inherited
            // children.
            lapsLabel = Factories.ImageLabelFactory.Create(transform, Resources.Load<Sprite>(MultiLapIcon), null, 19,
                FontTypeFace.Proportional);
            // The icon is fixed at 16x16 whatever size the sprite has.
            lapsLabel.Image.Size = new Vector2(16, 16);
            lapsLabel.name = "lapsLabel";
        }

        /// <summary>
        /// Shows the count only for more than one lap: SetLaps(1) sets the text "1" but hides the
        /// label, SetLaps(3) shows "3", and zero or negative values stay hidden. TrimSize comes
        /// after the text change so the label fits the new string.
        /// </summary>
        public void SetLaps(int laps)
        {
            lapsLabel.Text = laps.ToString();
            lapsLabel.Active = laps > 1;
            lapsLabel.TrimSize();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Placed after base.LayoutChildren so this fixed position wins over anything the base
            // layout set.
            lapsLabel.Left = 23;
            lapsLabel.Top = 135;
        }
    }

    public class OnlineRaceRouteDetailViewMobile : OnlineRaceRouteDetailViewBase
    {
        protected override void Initialize()
        {
            base.Initialize();

            // The mobile layout has no route length and climb element, so it is removed right
            // after the base view creates it.
            Destroy(routeLengthClimb.gameObject);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            routeInfo.Height = 60;
            routeInfo.Layout(0, 0, 0, 0, 20, 16, 0, 0);

            routeVideo.Layout(0, 1, 0, 1, 20, 0, 0, 20);

            // The lap label moves right past whichever record labels are visible: both visible
            // gives 260, exactly one gives 140, none gives 20. Top is 56 in all cases, replacing
            // the base value of 135.
            if (routePersonalRecordLabel.Active && routeRecordLabel.Active)
            {
                lapsLabel.Left = 260;
            }
            else if (routePersonalRecordLabel.Active || routeRecordLabel.Active)
            {
                lapsLabel.Left = 140;
            }
            else
            {
                lapsLabel.Left = 20;
            }
            
            lapsLabel.Top = 56;
        }
    }

    public class OnlineRacesDashboardViewAppleTv : OnlineRacesDashboardViewDesktop
    {
        public UILabel CreateRaceInfoLabel { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            // Apple TV gets an explanatory label in place of the create-race button inherited from
            // the desktop view.
            Destroy(CreateRaceButton.gameObject);

            CreateRaceInfoLabel = Factories.LabelFactory.Create(transform, 16, Fonts.WorkSansBlack);
            CreateRaceInfoLabel.Text = I18n.Dashboard.Get("tvOsOnlineRaceCreateRaceLabelText");
        }

        /// <summary>
        /// Paging input is handled only while focus navigation has the title button selected.
        /// Horizontal input is throttled to one page step per 0.5 seconds through lastInputTime,
        /// and the two axis checks cannot both pass in one frame. Submit skips the throttle, asks
        /// both pagers to advance with roll set to true, and resets lastInputTime, so a horizontal
        /// move right after it waits out the delay.
        /// </summary>
        protected override void CheckPagerNavigation()
        {
            if (((DashboardScreenAppleTv) Controller.DashboardController.View).Navigation.Selected?.Rect ==
                TitleInvisibleButton)
            {
                if (Time.time - lastInputTime > 0.5f)
                {
                    if (Input.GetAxis("Horizontal") < 0)
                    {
                        lastInputTime = Time.time;
                        ShowPreviousPage();
                    }

                    if (Input.GetAxis("Horizontal") > 0)
                    {
                        lastInputTime = Time.time;
                        ShowNextPage();
                    }
                }

                if (Input.GetButtonDown("Submit"))
                {
                    ShowNextPage(true);
                    lastInputTime = Time.time;
                }
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Center is set before Top, so the label keeps its horizontal centering on the list
            // while Top overrides the vertical position to sit 10 units below the list.
            CreateRaceInfoLabel.Width = ListsPageView.Width;
            CreateRaceInfoLabel.Height = 30;
            CreateRaceInfoLabel.Center = ListsPageView.Center;
            CreateRaceInfoLabel.Top = ListsPageView.Bottom + 10;
        }
    }

    public abstract class OnlineRacesDashboardViewBase : UIView
    {
        private const string PreviousButtonIcon = "Images/Icons/arrow-left";
        private const string NextButtonIcon = "Images/Icons/arrow-right";

        /// <summary>
        /// The setter is protected, so derived views must assign this and RouteDetailView, because
        /// Update reads both every frame.
        /// </summary>
        public OnlineRaceDetailViewBase RaceDetailView { get; protected set; }
        public OnlineRaceRouteDetailViewBase RouteDetailView { get; protected set; }
        public OnlineRaceDashboardActionButton ActionButton { get; private set; }

        public OnlineRacesFilterView FilterView { get; private set; }

        public OnlineRacesListView CurrentRacesList { get; private set; }
        public OnlineRacesListView MyRacesList { get; private set; }
        public OnlineRacesListView UpcomingRacesList { get; private set; }

        public OnlineRacesDashboardViewController Controller { get; private set; }

        public UIPageView ListsPageView { get; private set; }

        public UIButton PreviousButton { get; private set; }
        public UIButton NextButton { get; private set; }

        public UIPageView TitlesPageView { get; private set; }

        public UIButton CreateRaceButton { get; protected set; }

        private UIWaitingIndicatorView waitingIndicator;

        protected override void Awake()
        {
            base.Awake();
            
            // Initialize binds the filter, list and action callbacks to this controller, so it
            // must exist before Initialize runs.
            Controller = this.AddComponent<OnlineRacesDashboardViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The container itself takes no pointer hits; its children still can.
            RaycastTarget = false;

            TitlesPageView = Create<UIPageView>(transform, "TitlesPageView");
            TitlesPageView.VisiblePageCount = 2;
            TitlesPageView.CornerRadius = new Vector4(16, 16, 0, 0);
            TitlesPageView.BackgroundColor = Colors.Black;
            TitlesPageView.Size = new Vector2(447, 42);

            PreviousButton = Create<UIButton>(TitlesPageView.transform, "PreviousButton");
            PreviousButton.AddComponent<MouseOverPointer>();
            PreviousButton.BackgroundColor = Colors.Clear;
            PreviousButton.Image.Size = new Vector2(18, 35);
            // The button is 1.5 times its image: 18x35 becomes 27x52.5. NextButton reaches the
            // same 27x52.5 by setting its size, copying it to the image and scaling it again.
            PreviousButton.Size = PreviousButton.Image.Size * 1.5f;
            PreviousButton.Image.Sprite = Resources.Load<Sprite>(PreviousButtonIcon);
            PreviousButton.Image.Color = Colors.White50;
            PreviousButton.CornerRadius = Vector4.one * 10;

            NextButton = Create<UIButton>(TitlesPageView.transform, "NextButton");
            NextButton.AddComponent<MouseOverPointer>();
            NextButton.Size = new Vector2(18, 35);
            NextButton.BackgroundColor = Colors.Clear;
            NextButton.Image.Size = NextButton.Size;
            NextButton.Size = NextButton.Image.Size * 1.5f;
            NextButton.Image.Sprite = Resources.Load<Sprite>(NextButtonIcon);
            NextButton.Image.Color = Colors.White50;
            NextButton.CornerRadius = Vector4.one * 10;

            FilterView = Create<OnlineRacesFilterView>(transform, "FilterView");
            FilterView.Size = new Vector2(447, 40);
            FilterView.OrderAction = Controller.SetOrder;
            FilterView.OrderTypeAction = Controller.SetOrderType;
            FilterView.SearchAction = Controller.SetSearch;

            ListsPageView = Create<UIPageView>(transform, "ListsPageView");
            ListsPageView.Size = new Vector2(447, 392);
            // Any page change on the list pager recolors the titles so the matching title is
            // highlighted.
            ListsPageView.OnValueChanged.AddListener(v => { HighlightPagerTitleText((int) ListsPageView.CurrentPage); });

            // The call order fixes the page order: index 0 is all races, 1 my races, 2 upcoming.
            // Each call adds one page to both pagers, so title page i always belongs to list page
            // i.
            CurrentRacesList = CreateRaceList(I18n.Dashboard.Get("onlineRaceCategoriesTabAllRaces"));
            MyRacesList = CreateRaceList(I18n.Dashboard.Get("onlineRaceCategoriesTabMyRaces"));
            UpcomingRacesList = CreateRaceList(I18n.Dashboard.Get("onlineRaceCategoriesTabUpcoming"));

            PreviousButton.OnClick.AddListener(ShowPreviousPage);
            NextButton.OnClick.AddListener(ShowNextPage);

            ActionButton = Create<OnlineRaceDashboardActionButton>(transform, "ActionButton");
            ActionButton.DashboardController = Controller;
            ActionButton.Size = new Vector2(225, 90);
            ActionButton.OnClick.AddListener(Controller.ActionButtonClicked);

            waitingIndicator = Create<UIWaitingIndicatorView>(transform, null);
            // The spinner is tied to the list pager, so SetWaiting covers the lists and not the
            // whole dashboard.
            waitingIndicator.SetTarget(ListsPageView);
        }

        protected override void Update()
        {
            base.Update();

            // With three pages, page 0 shows only Next, page 1 shows both arrows, and page 2 shows
            // only Previous.
            NextButton.Active = ListsPageView.CurrentPage < ListsPageView.PageCount - 1;
            PreviousButton.Active = ListsPageView.CurrentPage > 0;

            // Detail views and the action button appear only while a race is selected.
            var active = Controller.SelectedRace != null;
            RouteDetailView.Active = active;
            RaceDetailView.Active = active;
            ActionButton.Active = active;
        }

        public void ReloadData()
        {
            CurrentRacesList.ReloadData();
            MyRacesList.ReloadData();
            UpcomingRacesList.ReloadData();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            PreviousButton.Layout(0, 0.5f, 0, 0.5f, 10, 0, 0, 0);
            NextButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, 10, 0);
            ActionButton.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 10);
        }

        private void HighlightPagerTitleText(int currentPage)
        {
            // Expects child i of the title content to be title page i and to carry a Text
            // component. The current page turns yellow and every other title turns white.
            for (int i = 0; i < TitlesPageView.PageCount; i++)
            {
                TitlesPageView.Content.transform.GetChild(i).GetComponent<Text>().color = currentPage == i
                    ? Colors.Yellow
                    : Colors.White;
            }
        }

        private OnlineRacesListView CreateRaceList(string listTitle)
        {
            // The title label is sized to its text before it is added as a title page.
            var titlesLabel = Factories.LabelFactory.Create(TitlesPageView.transform, 25, FontTypeFace.Proportional);
            titlesLabel.Text = listTitle;
            titlesLabel.TrimSize();
            TitlesPageView.AddPage(titlesLabel);

            var racesList = Create<OnlineRacesListView>(ListsPageView.transform, null);
            racesList.BackgroundColor = Colors.Black70;
            racesList.CornerRadius = new Vector4(0, 0, 16, 16);
            racesList.Size = new Vector2(447, 382);
            // All three lists report selection changes to the same controller method.
            racesList.Controller.OnlineRaceSelectionChanged = Controller.SelectedOnlineRaceChanged;
            ListsPageView.AddPage(racesList);

            return racesList;
        }

        public void SetWaiting(bool waiting)
        {
            // Show takes null here; Hide takes no argument.
            if (waiting) waitingIndicator.Show(null);
            else waitingIndicator.Hide();
        }

        protected void ShowPreviousPage()
        {
            ShowPreviousPage(false);
        }

        /// <summary>
        /// Titles move first, then lists, then the controller's filter, so all three step back
        /// together.
        /// </summary>
        private void ShowPreviousPage(bool roll)
        {
            TitlesPageView.ShowPreviousPage(roll);
            ListsPageView.ShowPreviousPage(roll);
            Controller.PreviousRaceFilter();
        }

        protected void ShowNextPage()
        {
            ShowNextPage(false);
        }

        /// <summary>
        /// Mirrors ShowPreviousPage, moving forward; the parameterless overload passes roll as
        /// false, and the Apple TV Submit handler passes true.
        /// </summary>
        protected void ShowNextPage(bool roll)
        {
            TitlesPageView.ShowNextPage(roll);
            ListsPageView.ShowNextPage(roll);
            Controller.NextRaceFilter();
        }
    }
}
