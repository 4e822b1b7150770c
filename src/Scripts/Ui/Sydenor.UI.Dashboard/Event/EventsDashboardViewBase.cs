/*
 * Builds an events dashboard panel with a title pager over three paged race lists (all, mine,
 * upcoming), plus a filter bar, an action button and a waiting indicator. Initialize wires the
 * filter callbacks, each list's selection and the action button to one shared controller, so that
 * controller must already exist when Initialize runs. The arrow buttons move the title pager and
 * the list pager together and step the controller's event filter, and a list page change recolors
 * the titles. Update enables the arrows from page bounds and shows the detail views and action
 * button only while the controller has a selected event. Derived views must assign EventDetailView
 * and RouteDetailView, because Update sets their Active state without a null check.
 */
using Sydenor.Backend;
using Sydenor.Backend.Event;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.Event
{
    public abstract class EventsDashboardViewBase : PeldaRia.UI.UIView
    {
        #region constants

        /// <summary>
        /// Paths under a Resources folder, loaded with Resources.Load for the two pager arrow
        /// sprites.
        /// </summary>
        private const string PreviousButtonIcon = "Images/Icons/arrow-left";
        private const string NextButtonIcon = "Images/Icons/arrow-right";

        #endregion

        #region members

        /// <summary>
        /// Created in Initialize over ListsPageView and shown or hidden only through SetWaiting.
        /// </summary>
        private UIWaitingIndicatorView waitingIndicator;

        #endregion

        #region properties

        /// <summary>
        /// Derived views set these through the protected setters, and Update toggles them every
        /// frame.
        /// </summary>
        public EventDetailViewBase EventDetailView { get; protected set; }
        public OnlineRaceRouteDetailViewBase RouteDetailView { get; protected set; }

        public OnlineRaceDashboardActionButton ActionButton { get; private set; }
        public OnlineRacesFilterView FilterView { get; private set; }
        public OnlineRacesListView CurrentEventsList { get; private set; }
        public OnlineRacesListView MyEventsList { get; private set; }
        public OnlineRacesListView UpcomingEventsList { get; private set; }
        public EventsDashboardViewController Controller { get; private set; }
        public UIPageView ListsPageView { get; private set; }
        public UIButton PreviousButton { get; private set; }
        public UIButton NextButton { get; private set; }
        public UIPageView TitlesPageView { get; private set; }
        public UIButton CreateEventButton { get; protected set; }

        #endregion

        #region lifecycle

        /// <summary>
        /// Initialize binds Controller's methods as delegates, so Controller has to be added before
        /// Initialize runs.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // Initializing MVC members
            Controller = this.AddComponent<EventsDashboardViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            RaycastTarget = false;

            // Page pager
            TitlesPageView = Create<UIPageView>(transform, "TitlesPageView");
            TitlesPageView.VisiblePageCount = 2;
            // The title strip rounds its top corners and each list rounds its bottom corners
            // (CreateRaceList), and both are 447 wide.
            TitlesPageView.CornerRadius = new Vector4(16f, 16f, 0f, 0f);
            TitlesPageView.BackgroundColor = Colors.Black;
            TitlesPageView.Size = new Vector2(447, 42);

            // Pager previous button
            PreviousButton = Create<UIButton>(TitlesPageView.transform, "PreviousButton");
            PreviousButton.AddComponent<MouseOverPointer>();
            PreviousButton.BackgroundColor = Colors.Clear;
            PreviousButton.Image.Size = new Vector2(18, 35);
            // The hit area is 1.5 times the 18x35 icon, which gives 27x52.5 of padding around the
            // arrow.
            PreviousButton.Size = PreviousButton.Image.Size * 1.5f;
            PreviousButton.Image.Sprite = Resources.Load<Sprite>(PreviousButtonIcon);
            PreviousButton.Image.Color = Colors.White50;
            PreviousButton.CornerRadius = Vector4.one * 10;

            // Pager next button
            NextButton = Create<UIButton>(TitlesPageView.transform, "NextButton");
            NextButton.AddComponent<MouseOverPointer>();
            // This reaches the same end size as PreviousButton in a different way: 18x35 is copied
            // to the image, then the button grows to 27x52.5.
            NextButton.Size = new Vector2(18, 35);
            NextButton.BackgroundColor = Colors.Clear;
            NextButton.Image.Size = NextButton.Size;
            NextButton.Size = NextButton.Image.Size * 1.5f;
            NextButton.Image.Sprite = Resources.Load<Sprite>(NextButtonIcon);
            NextButton.Image.Color = Colors.White50;
            NextButton.CornerRadius = Vector4.one * 10;

            // Filter
            FilterView = Create<OnlineRacesFilterView>(transform, "FilterView");
            FilterView.Size = new Vector2(447, 40);
            // Filter edits go straight to the controller's setters, and the view does no filtering
            // itself.
            FilterView.OrderAction = Controller.SetOrder;
            FilterView.OrderTypeAction = Controller.SetOrderType;
            FilterView.SearchAction = Controller.SetSearch;

            // List views page view
            ListsPageView = Create<UIPageView>(transform, "ListsPageView");
            ListsPageView.Size = new Vector2(447, 392);
            // The listener ignores the event value and reads CurrentPage, then recolors the title
            // with the same index.
            ListsPageView.OnValueChanged.AddListener(v => { 
                HighlightPagerTitleText(ListsPageView.CurrentPage);
            });

            // List views
            CurrentEventsList = CreateRaceList(I18n.Dashboard.Get("eventCategoriesTabAllEvents"));
            MyEventsList = CreateRaceList(I18n.Dashboard.Get("eventCategoriesTabMyEvents"));
            UpcomingEventsList = CreateRaceList(I18n.Dashboard.Get("eventCategoriesTabUpcomingEvents"));

            // Hooks for page changes
            PreviousButton.OnClick.AddListener(ShowPreviousPage);
            NextButton.OnClick.AddListener(ShowNextPage);

            // Race action button
            ActionButton = Create<OnlineRaceDashboardActionButton>(transform, "ActionButton");
            ActionButton.DashboardController = Controller;
            ActionButton.Size = new Vector2(200, 90);
            ActionButton.OnClick.AddListener(Controller.ActionButtonClicked);

            // Waiting indicator
            waitingIndicator = Create<UIWaitingIndicatorView>(transform, null);
            waitingIndicator.SetTarget(ListsPageView);
        }

        protected override void Update()
        {
            base.Update();

            // With three pages, Next is active on pages 0 and 1 and Previous on pages 1 and 2.
            NextButton.Active = ListsPageView.CurrentPage < ListsPageView.PageCount - 1;
            PreviousButton.Active = ListsPageView.CurrentPage > 0;

            // The details and the action button have no content without a selection, so all three
            // follow the same flag.
            bool show = Controller.SelectedEvent != null;
            RouteDetailView.Active = show;
            EventDetailView.Active = show;
            ActionButton.Active = show;
        }

        public void ReloadData()
        {
            // Reload lists of all events for dashboard
            CurrentEventsList.ReloadData();
            MyEventsList.ReloadData();
            UpcomingEventsList.ReloadData();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            PreviousButton.Layout(0, 0.5f, 0, 0.5f, 10, 0, 0, 0);
            NextButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, 10, 0);
            ActionButton.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 10);

            // If the parent screen's active workout button would come within 20 units of the
            // action button's right edge, that edge is pulled back. For example, with the workout
            // button's Left at 900 and the action button's Right at 890, 890 > 880, so Right
            // becomes 880.
            var dashScreen = GetComponentInParent<DashboardScreenBase>();
            if (dashScreen && dashScreen.WorkoutButton && dashScreen.WorkoutButton.Active && ActionButton.Right > dashScreen.WorkoutButton.Left - 20)
            {
                ActionButton.Right = dashScreen.WorkoutButton.Left - 20;
            }
        }

        #endregion

        #region page control

        private void HighlightPagerTitleText(int currentPage)
        {
            // Title labels are Content's children in AddPage order, so child i titles list page i.
            // The current one turns yellow and the others white.
            for (int i = 0; i < TitlesPageView.PageCount; i++)
            {
                var item = TitlesPageView.Content.transform.GetChild(i).GetComponent<Text>();
                item.color = currentPage == i ? Colors.Yellow : Colors.White;
            }
        }

        private OnlineRacesListView CreateRaceList(string listTitle)
        {
            // Each list gets a size-25 title label trimmed to its text and added as the next title
            // page.
            var l = LabelFactory.Create(TitlesPageView.transform, 25, FontTypeFace.Proportional);
            l.Text = listTitle;
            l.TrimSize();
            TitlesPageView.AddPage(l);

            var racesListView = Create<OnlineRacesListView>(ListsPageView.transform, null);
            racesListView.BackgroundColor = Colors.Black70;
            racesListView.CornerRadius = new Vector4(0, 0, 16, 16);
            racesListView.Size = new Vector2(447, 382);
            // A selection in any of the three lists reports to the same dashboard controller, and
            // Update reads its SelectedEvent.
            racesListView.Controller.OnlineRaceSelectionChanged = Controller.SelectedEventChanged;
            ListsPageView.AddPage(racesListView);
            return racesListView;
        }

        public void SetWaiting(bool waiting)
        {
            // Show gets null, and the target was already set once in Initialize.
            if (waiting)
                waitingIndicator.Show(null);
            else
                waitingIndicator.Hide();
        }

        #region page show methods

        protected void ShowPreviousPage()
        {
            ShowPreviousPage(false);
        }

        /// <summary>
        /// The title pager, the list pager and the controller's filter move in one step so that all
        /// three stay in sync. The roll flag is passed to both pagers unchanged.
        /// </summary>
        private void ShowPreviousPage(bool roll)
        {
            TitlesPageView.ShowPreviousPage(roll);
            ListsPageView.ShowPreviousPage(roll);
            Controller.PreviousEventFilter();
        }

        protected void ShowNextPage()
        {
            ShowNextPage(false);
        }

        /// <summary>
        /// This mirrors ShowPreviousPage(bool): both pagers advance and the controller steps to its
        /// next event filter.
        /// </summary>
        protected void ShowNextPage(bool roll)
        {
            TitlesPageView.ShowNextPage(roll);
            ListsPageView.ShowNextPage(roll);
            Controller.NextEventFilter();
        }

        #endregion

        #endregion
    }
}
