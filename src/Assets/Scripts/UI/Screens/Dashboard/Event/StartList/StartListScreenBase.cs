/*
 * Shows an event's participant list in a left column and details of the selected participant in a
 * right column. The base screen adds a StartListScreenController in Awake and wires into it the
 * filter view's sort and search actions and the list's own controller; the controller then loads
 * the data and calls ShowLoading. Selecting a list row passes that racer to UpdateRightColumn,
 * which updates the model view, career logo and user detail view. The desktop and mobile
 * subclasses supply their own title and model views, and the desktop one also rebuilds a focus
 * navigation graph whenever the loading state or the visible rows change.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.Utils;
using Sydenor.UI.UserProfile;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.Event.StartList
{
    public abstract class StartListScreenBase : ScreenWithBackground
    {
        private StartListUserDetailView userDetailView;
        protected TitleViewBase titleView;
        protected RacersListView racersListView;
        protected UIRect rightColumnRect;
        protected UIWaitingIndicatorView waitingIndicator;

        public RacersFilterView RacersFilterView { get; private set; }
        public BaseModelView ModelView { get; private set; }
        public UICachedRawImageView CareerLevelLogoImage { get; private set; }
        public StartListScreenController Controller { get; private set; }

        /// <summary>
        /// Space left below the list; the list height subtracts it, and the mobile screen overrides
        /// it with 35.
        /// </summary>
        protected virtual int BottomMargin { get; } = 88;

        protected override void Awake()
        {
            base.Awake();
            // Initialize wires into Controller and CreateModelView reads its sport profile, so the
            // controller has to exist before those run.
            Controller = this.AddComponent<StartListScreenController>();
        }

        protected override void Start()
        {
            base.Start();
            // EventType is read here rather than in Initialize, so this replaces the default title
            // set there; other event types keep the start list title.
            if (Controller.EventType == Backend.Event.EventType.GroupRide)
            {
                titleView.SetTitle(I18n.Dashboard.Get("groupRideParticipants"));
            }
        }

        protected abstract TitleViewBase CreateTitleView();
        protected abstract BaseModelView CreateModelView();

        protected override void Initialize()
        {
            base.Initialize();
            CloseOnEscape = true;
            titleView = CreateTitleView();
            titleView.SetTitle(I18n.Dashboard.Get("onlineRacesStartList"));
            titleView.CloseButtonAction = Close;
            racersListView = UIRect.Create<RacersListView>(transform);
            racersListView.Size = new Vector2(447, 536);
            racersListView.CornerRadius = new Vector4(0, 0, 16, 16);
            racersListView.MaskChildren = true;
            racersListView.BackgroundColor = Colors.White25;
            racersListView.OnItemSelected.AddListener(OnRacerListItemSelected);
            racersListView.Z = -2000;
            // Hands the list's own controller to the screen controller, which pushes the filtered
            // and sorted racers into it.
            Controller.RacersListViewController = racersListView.Controller;

            RacersFilterView = UIRect.Create<RacersFilterView>(transform);
            RacersFilterView.Size = new Vector2(447, 44);
            RacersFilterView.CornerRadius = new Vector4(16, 16, 0, 0);
            // The filter controls call straight into the controller, which re-sorts its cached
            // racers without reloading them.
            RacersFilterView.OrderAction = Controller.SetOrder;
            RacersFilterView.OrderTypeAction = Controller.SetOrderType;
            RacersFilterView.SearchAction = Controller.Search;

            rightColumnRect = UIRect.Create<UIRect>(transform, "rightColumnRect");
            CareerLevelLogoImage = UIRect.Create<UICachedRawImageView>(rightColumnRect.transform, "CareerLevelLogoImage");
            CareerLevelLogoImage.Size = new Vector2(445, 50);
            // The career logo stays hidden until the first racer is selected and the model view is
            // initialized.
            CareerLevelLogoImage.Active = false;
            ModelView = CreateModelView();
            ModelView.RaycastTarget = false;
            userDetailView = UIRect.Create<StartListUserDetailView>(rightColumnRect.transform, "userDetailView");
            userDetailView.Size = new Vector2(447, 116);
            userDetailView.Z = -2000;

            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
            waitingIndicator.SetTarget(this);

            // Moving the title to the end of the sibling list makes Unity's UI draw it over the
            // other children.
            titleView.SetAsLastSibling();
        }

        private void OnRacerListItemSelected(int section, int row)
        {
            // Only the row is used to index the controller's data; the section argument is
            // ignored.
            var racer = racersListView.Controller.Data[row];
            UpdateRightColumn(racer);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            titleView.Width = Width;

            // The two columns sit 10 units on either side of the center: with Width 1000, the
            // filter and list end at 490 and the right column starts at 510.
            RacersFilterView.Right = Width * 0.5f - 10;
            RacersFilterView.Top = titleView.Height;

            // The list takes the height left after the title, the filter row and the bottom
            // margin: Height 800, title 80, filter 44 and margin 88 give 588.
            racersListView.Height = Height - titleView.Height - RacersFilterView.Height - BottomMargin;
            racersListView.Right = Width * 0.5f - 10;
            racersListView.Top = RacersFilterView.Bottom;

            // The right column spans the filter plus list height, so both columns share the same
            // top and bottom edges.
            rightColumnRect.Size = new Vector2(racersListView.Width, RacersFilterView.Height + racersListView.Height);
            rightColumnRect.Left = Width * 0.5f + 10;
            rightColumnRect.Top = titleView.Height;

            CareerLevelLogoImage.Width = rightColumnRect.Width;
            CareerLevelLogoImage.Top = 200;

            ModelView.Size = new Vector2(racersListView.Width, racersListView.Height + RacersFilterView.Height);
            ModelView.Position = new Vector2(60, 50);

            userDetailView.Layout(0, 1, 0, 1, 0, 0, 0, 0);
        }

        public virtual void ShowLoading(bool show)
        {
            if (show)
            {
                waitingIndicator.Show(Close);
            }
            else
            {
                waitingIndicator.Hide();
            }
        }

        private void UpdateRightColumn(Backend.Event.EventRiderData racer)
        {
            var jerseyColor = ColorUtils.FromHex(racer.JerseyColor);
            var skinColor = ColorUtils.FromHex(racer.SkinColor);
            // The first selected racer builds the model view with all its looks and reveals the
            // career logo; later selections change gender, jersey and colors on the existing
            // model.
            if (!ModelView.Initialized)
            {
                ModelView.Initialize(racer.Gender, skinColor, jerseyColor, racer.JerseyId);
                CareerLevelLogoImage.Active = true;
            }
            else
            {
                ModelView.SetGender(racer.Gender);
                ModelView.SetJersey(racer.JerseyId);
                ModelView.SetJerseyColor(jerseyColor);
                ModelView.SetSkinColor(skinColor);
            }

            CareerLevelLogoImage.Url = racer.CareerlevelLogoHorizontal;
            // For external events, the detail view shows full name and team instead of user name
            // and career level.
            userDetailView.SetUserData(racer, Controller.IsExternalEvent);
        }
    }

    public class StartListScreenDesktop : StartListScreenBase
    {
        /// <summary>
        /// Focus graph over the screen's buttons, search input and visible list rows;
        /// UpdateNavigation rebuilds it from scratch each time.
        /// </summary>
        private UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();
            navigation = this.AddComponent<UINavigation>();
            navigation.FocusChanged = OnSelectedGameObjectChanged;
            // List nodes belong to the rows currently visible, so any change to those rows
            // requires a rebuild.
            racersListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            UpdateNavigation();
        }

        protected override void Start()
        {
            base.Start();
            // Rebuilt again after the base Start has run.
            UpdateNavigation();
        }

        protected override BaseModelView CreateModelView()
        {
            if (Controller.CurrentSportProfile == Backend.User.Settings.SportProfile.Cycling)
            {
                return UIRect.Create<UserProfileRiderModelViewDesktop>(rightColumnRect.transform);
            }
            else
            {
                return UIRect.Create<UserProfileRunnerModelViewDesktop>(rightColumnRect.transform);
            }
        }

        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewDesktop>(transform);
        }

        /// <summary>
        /// Keeps the list selection in step with focus: only focus inside a scroll view counts, and
        /// the list item that encloses it becomes the selected row.
        /// </summary>
        private void OnSelectedGameObjectChanged()
        {
            var focused = navigation.Selected;
            var rect = focused.Rect;
            if (rect == null) return;
            if (rect.GetComponentInParent<UIScrollView>() == null) { return; }

            var item = rect.GetComponentInParent<RacersListItemView>();
            racersListView.SetSelectedItem(item);
        }

        public override void ShowLoading(bool show)
        {
            base.ShowLoading(show);
            // Rebuilding after the indicator toggles makes the graph match whether loading is
            // shown.
            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            navigation.Clear();

            // While loading, the indicator's cancel button is the only node and the default focus.
            if (waitingIndicator.Active)
            {
                var node = navigation.Add(waitingIndicator.cancelButton.ButtonComponent);
                navigation.Default = node;
                return;
            }

            var titleCloseNode = navigation.Add(titleView.CloseButton.ButtonComponent);
            navigation.Default = titleCloseNode;

            var (sortByNameNode, sortByFtpNode, ascendingNode, descendingNode, searchBtnNode, searchInputNode) = GetFilterNodes();
            var (listNodes, lastNodeFirstRow, lastNodeLastRow) = NavigationNodesFactory.GetListNodes(navigation, racersListView);
            NavigationNodesFactory.CreateListNavigation(listNodes, titleCloseNode, titleCloseNode, titleCloseNode, searchInputNode);
            // The close button and filter controls wrap around as one row. Right from close goes
            // to the last node of the list's first row, or to sort-by-name when that node is null,
            // and Right from the search input leads back to close.
            titleCloseNode.Down(searchInputNode).Left(searchInputNode).Right(lastNodeFirstRow ?? sortByNameNode).Up(lastNodeLastRow ?? searchInputNode);
            // Each filter control moves Left and Right along the row, Down into the list and Up to
            // the close button.
            sortByNameNode.Left(titleCloseNode).Right(sortByFtpNode).Down(lastNodeFirstRow).Up(titleCloseNode);
            sortByFtpNode.Left(sortByNameNode).Right(ascendingNode).Down(lastNodeFirstRow).Up(titleCloseNode);
            ascendingNode.Left(sortByFtpNode).Right(descendingNode).Down(lastNodeFirstRow).Up(titleCloseNode);
            descendingNode.Left(ascendingNode).Right(searchBtnNode).Down(lastNodeFirstRow).Up(titleCloseNode);
            searchBtnNode.Left(descendingNode).Right(searchInputNode).Down(lastNodeFirstRow).Up(titleCloseNode);
            searchInputNode.Left(searchBtnNode).Right(titleCloseNode).Down(lastNodeFirstRow).Up(titleCloseNode);

            navigation.UpdateTopology();
        }

        /// <summary>
        /// Adds the six filter controls as nodes; the tuple order must match the destructuring in
        /// UpdateNavigation.
        /// </summary>
        private (Node, Node, Node, Node, Node, Node) GetFilterNodes()
        {
            var sortByNameNode = navigation.Add(RacersFilterView.NameSortButton.ButtonComponent);
            var sortByFtpNode = navigation.Add(RacersFilterView.FtpSortButton.ButtonComponent);
            var ascendingNode = navigation.Add(RacersFilterView.AscendingButton.ButtonComponent);
            var descendingNode = navigation.Add(RacersFilterView.DescendingButton.ButtonComponent);
            var searchBtnNode = navigation.Add(RacersFilterView.SearchButton.ButtonComponent);
            var searchInputNode = navigation.Add(RacersFilterView.SearchInput.InputFieldComponent);
            return (sortByNameNode, sortByFtpNode, ascendingNode, descendingNode, searchBtnNode, searchInputNode);
        }
    }

    public class StartListScreenMobile : StartListScreenBase
    {
        protected override BaseModelView CreateModelView()
        {
            if (Controller.CurrentSportProfile == Backend.User.Settings.SportProfile.Cycling)
            {
                return UIRect.Create<UserProfileRiderModelViewMobile>(rightColumnRect.transform);
            }
            else
            {
                return UIRect.Create<UserProfileRunnerModelViewMobile>(rightColumnRect.transform);
            }
        }

        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewMobile>(transform);
        }

        protected override int BottomMargin { get; } = 35;

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // This must follow base.LayoutChildren, because it overrides the model position that
            // the base layout sets.
            ModelView.Position = new Vector2(110, -38);
        }
    }
}
