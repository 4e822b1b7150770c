/*
 * Runs the desktop dashboard screen, which shows either a route dashboard or an online-races
 * dashboard by sliding a content panel twice the screen's width sideways, and rebuilds the
 * focus-navigation graph for whatever is visible. ShowRouteDashboard and ShowEventDashboard get or
 * create their view and animate background alpha and content position. When the slide finishes,
 * they destroy the other view and call UpdateNavigation. UpdateNavigation picks one builder: a
 * dialog builder keyed on the first open dialog, else the start indicator, then the route view,
 * then the races view. Each builder clears the shared Navigation, adds nodes, links their four
 * directions and sets the default node.
 */
using JetBrains.Annotations;
using Sydenor.Backend.Event;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Dashboard.Challenge;
using Sydenor.UI.Dashboard.Event;
using Sydenor.UI.Dashboard.RecommendedRoutes;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Dashboard.VirtualPartners;
using Sydenor.UI.Dialog;
using System;
using UnityEngine;
using UnityEngine.UI;
using PeldaRia;
using PeldaRia.UI;
using PeldaRia.Utils.Clocks;

namespace Sydenor.UI.Dashboard
{
    public class DashboardScreenDesktop : DashboardScreenBase
    {
        /// <summary>
        /// Last challenge page seen by the page listener, so navigation is rebuilt only when the
        /// page index really changes. It starts at 0 and is shared by every route view this screen
        /// connects.
        /// </summary>
        private int currentChallengePage;
        /// <summary>
        /// Same role as currentChallengePage, for the recommended-routes pager.
        /// </summary>
        private int currentRecommendationPage;

        /// <summary>
        /// Added in Initialize and null before it runs. Every builder below clears and refills this
        /// one instance rather than creating a new graph.
        /// </summary>
        public UINavigation Navigation { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            Navigation = this.AddComponent<UINavigation>();
        }

        /// <summary>
        /// Virtual, so a subclass can return a derived races view. The view is parented under
        /// Content, so it moves with the sliding panel.
        /// </summary>
        [NotNull]
        protected virtual EventsDashboardViewDesktop CreateOnlineRacesDashboardView()
        {
            return UIRect.Create<EventsDashboardViewDesktop>(Content.transform);
        }

        /// <summary>
        /// Returns the first EventsDashboardViewDesktop, or a subclass of it, under Content. By
        /// default GetComponentInChildren searches only active objects. The result is null once the
        /// route dashboard's completion callback has destroyed the view.
        /// </summary>
        [CanBeNull]
        protected virtual EventsDashboardViewDesktop GetOnlineRacesDashboardView()
        {
            return Content.GetComponentInChildren<EventsDashboardViewDesktop>();
        }

        public override void ShowRouteDashboard()
        {
            base.ShowRouteDashboard();

            var routeDashboard = GetOrCreateRouteDashboardView();

            // When a map is loaded the background goes fully transparent so the map shows behind
            // the route view; otherwise it is opaque.
            var backgroundColor = BackgroundImage.Color;
            backgroundColor.a = Controller.Map.MapLoaded ? 0 : 1;

            var contentPosition = Content.Position;
            // x = 0 puts the left half of the double-width Content on screen, where the route
            // dashboard sits.
            contentPosition.x = 0;

            // The races view is removed only in the completion callback, so it stays visible while
            // the panel slides. Unity's Destroy is deferred to the end of the frame, so the view
            // is deactivated first, before UpdateNavigation rebuilds the graph from what remains.
            AnimateDashboardChange(routeDashboard, contentPosition, backgroundColor, () =>
            {
                var oldRacesDashboardView = GetOnlineRacesDashboardView();
                if (oldRacesDashboardView != null)
                {
                    oldRacesDashboardView.Active = false;
                    Destroy(oldRacesDashboardView.gameObject);
                }

                UpdateNavigation();
            });
        }

        public override void ShowEventDashboard()
        {
            base.ShowEventDashboard();

            var eventDashboard = GetOrCreateEventDashboardView();

            var backgroundColor = BackgroundImage.Color;
            backgroundColor.a = 1;

            var contentPosition = Content.Position;
            // Content.Width is twice the screen width (see LayoutChildren), so half of it is one
            // screen. For a 1920-wide screen, Content is 3840 and x becomes -1920, bringing the
            // right half on screen.
            contentPosition.x = -Content.Width / 2;

            AnimateDashboardChange(eventDashboard, contentPosition, backgroundColor, () =>
            {
                // Looks up the base route type, so any route view variant under Content is cleared
                // once the slide to the events side ends.
                var oldRouteDashboard = Content.GetComponentInChildren<RouteDashboardViewBase>();
                if (oldRouteDashboard != null)
                {
                    oldRouteDashboard.Active = false;
                    Destroy(oldRouteDashboard.gameObject);
                }

                UpdateNavigation();
            });
        }

        protected override void LayoutChildren()
        {
            // Doubling the width gives each dashboard one screen-wide half. The size is set before
            // base.LayoutChildren so the base pass lays out against the doubled width.
            Content.Size = new Vector2(Width * 2, Height);
            base.LayoutChildren();
        }

        /// <summary>
        /// An existing route view is reused as is. Only a newly created one is connected, so its
        /// listeners are attached once per view instance.
        /// </summary>
        private RouteDashboardViewDesktop GetOrCreateRouteDashboardView()
        {
            var dashboardView = Content.GetComponentInChildren<RouteDashboardViewDesktop>();
            if (dashboardView != null)
            {
                return dashboardView;
            }

            dashboardView = UIRect.Create<RouteDashboardViewDesktop>(Content.transform);
            ConnectRouteDashboardController(dashboardView);

            return dashboardView;
        }

        /// <summary>
        /// Hooks navigation rebuilds to data and page changes of the route view's challenges and
        /// recommendations. The argument must be a RouteDashboardViewDesktop, because the casts
        /// throw InvalidCastException for any other type. DataChanged is assigned, replacing any
        /// earlier handler, while page listeners are added.
        /// </summary>
        protected override void ConnectRouteDashboardController(RouteDashboardViewBase routeDashboard)
        {
            base.ConnectRouteDashboardController(routeDashboard);

            var challengesView = ((RouteDashboardViewDesktop)routeDashboard).ChallengesView;
            routeDashboard.ChallengesView.DataChanged = () =>
            {
                // Rebuilds only while the route view is the current view, or while none is set
                // yet. Data arriving for an off-screen route view therefore does not overwrite the
                // races navigation.
                if (CurrentView == routeDashboard.transform || CurrentView == null)
                {
                    UpdateNavigation();
                }
            };
            challengesView.PageView.OnValueChanged.AddListener((v) =>
            {
                // Example: stored page 0, the user pages forward, CurrentPage is 1, so the graph
                // is rebuilt and 1 is stored. Further value events while still on page 1 do
                // nothing.
                if (currentChallengePage != challengesView.PageView.CurrentPage)
                {
                    UpdateNavigation();
                    currentChallengePage = challengesView.PageView.CurrentPage;
                }
            });

            var recommendedRoutesView = ((RouteDashboardViewDesktop)routeDashboard).RecommendedRoutesView;
            recommendedRoutesView.DataChanged = () =>
            {
                if (CurrentView == routeDashboard.transform || CurrentView == null)
                {
                    UpdateNavigation();
                }
            };
            recommendedRoutesView.PageView.OnValueChanged.AddListener((v) =>
            {
                // Same page-change filter as for challenges, using its own counter so the two
                // pagers do not interfere.
                if (currentRecommendationPage != recommendedRoutesView.PageView.CurrentPage)
                {
                    UpdateNavigation();
                    currentRecommendationPage = recommendedRoutesView.PageView.CurrentPage;
                }
            });
        }

        /// <summary>
        /// Reuses the races view if one exists under Content; otherwise it creates one and links it
        /// to the dashboard controller in both directions.
        /// </summary>
        protected EventsDashboardViewBase GetOrCreateEventDashboardView()
        {
            var dashboardView = GetOnlineRacesDashboardView();
            if (dashboardView != null)
            {
                return dashboardView;
            }

            dashboardView = CreateOnlineRacesDashboardView();
            // The view's controller points back at the dashboard controller, and the dashboard
            // controller keeps the view controller as its online-races controller.
            dashboardView.Controller.DashboardController = Controller;
            Controller.OnlineRacesDashboardViewController = dashboardView.Controller;
            dashboardView.transform.localPosition = Vector3.zero;
            // The start-list flag is copied from the controller at creation time only; a reused
            // view keeps whatever it already had.
            dashboardView.EventDetailView.ShowStartList = Controller.ShowStartList;

            // Start refreshing online races lists on Desktop from the moment we create the list.
            Controller.LastRefreshOnlineRacesAttempt = Clock.Now;

            return dashboardView;
        }

        /// <summary>
        /// Background and content animate over the same 0.5 seconds. Only the content animation
        /// carries the completion action.
        /// </summary>
        private void AnimateDashboardChange(
            Component component,
            Vector2 position,
            Color color,
            Action animationCompletedAction
        )
        {
            BackgroundImage.SetColorAnimated(color, 0.5f);
            Content.SetPositionAnimated(position, 0.5f, animationCompletedAction);
            // CurrentView changes at once, not when the slide ends. DataChanged handlers firing
            // mid-slide therefore already compare against the target view.
            CurrentView = component.transform;
        }

        /// <summary>
        /// Rebuilds focus navigation for whatever is on top. An open dialog takes precedence over
        /// all dashboard content.
        /// </summary>
        public override void UpdateNavigation()
        {
            // When another screen covers this one, the existing graph is left untouched.
            if (!IsOnTop)
            {
                return;
            }

            if (dialogsView.IsAnyDialogDisplayed)
            {
                // Only the dialog at index 0 drives navigation. The cases are tested top-down, and
                // any dialog type not listed throws, so a new dialog type shown here needs its own
                // case.
                var dialog = dialogsView.GetDialog(0);
                switch (dialog)
                {
                    case Subscription.SubscriptionDialog _:
                        CreateSubscriptionDialogNavigation();
                        break;
                    case RacePasswordDialog _:
                        CreateRacePasswordDialogNavigation();
                        break;
                    case TwoButtonDialog _:
                        CreateTwoButtonDialogNavigation();
                        break;
                    case InfoDialog _:
                        CreateInfoDialogNavigation();
                        break;
                    default:
                        throw new Exception($"Unexpected dialog type on dashboard - {dialog.GetType()}");
                }

                // Returning here keeps dashboard nodes out of the graph while a dialog is open.
                // Each dialog builder calls UpdateTopology itself.
                return;
            }

            // The || chain short-circuits, so the start indicator wins over the route view, and
            // the route view over the races view. If no builder applies, the previous graph stays
            // and UpdateTopology is skipped.
            if (CreateStartIndicatorNavigation() ||
                CreateRouteNavigation() ||
                CreateRaceNavigation())
            {
                Navigation.UpdateTopology();
            }
        }

        private void CreateInfoDialogNavigation()
        {
            // Dialog builders deselect before clearing; the dashboard builders only clear.
            Navigation.Deselect();
            Navigation.Clear();

            var dialog = dialogsView.GetDialog<InfoDialog>();
            // A single node, which is also the default, so focus has nowhere else to go.
            var main = Navigation.Add(dialog.MainButton.ButtonComponent);
            Navigation.Default = main;
            Navigation.UpdateTopology();
        }

        private void CreateRacePasswordDialogNavigation()
        {
            Navigation.Deselect();
            Navigation.Clear();

            var dialog = dialogsView.GetDialog<RacePasswordDialog>();
            var input = Navigation.Add(dialog.PasswordInput.InputFieldComponent);
            var main = Navigation.Add(dialog.MainButton.ButtonComponent);
            var right = Navigation.Add(dialog.RightButton.ButtonComponent);

            // Layout: the password input sits above, and the main and right buttons sit side by
            // side below it, both leading back up to the input.
            input.Down(main);
            main.Up(input).Right(right);
            right.Up(input).Left(main);

            Navigation.Default = input;
            Navigation.UpdateTopology();
        }

        private void CreateSubscriptionDialogNavigation()
        {
            Navigation.Deselect();
            Navigation.Clear();

            // The close button belongs to dialogsView, not the dialog, and is added before the
            // null check. With no subscription dialog, the graph holds only close, and neither
            // Default nor UpdateTopology is set.
            var close = Navigation.Add(dialogsView.CloseButton.ButtonComponent);
            var dialog = dialogsView.GetDialog<Subscription.SubscriptionDialog>();
            if (dialog == null)
            {
                return;
            }
            var main = Navigation.Add(dialog.MainButton.ButtonComponent);
            // Restore is added only when visible. When it is null, main's Down and privacy's Right
            // receive null links.
            var restore = dialog.RestorePurchaseButton.Active ? Navigation.Add(dialog.RestorePurchaseButton.ButtonComponent) : null;
            var tou = Navigation.Add(dialog.TermsOfUseButton.ButtonComponent);
            var privacy = Navigation.Add(dialog.PrivacyPolicyButton.ButtonComponent);

            // Close leads down to main. Terms of use and privacy form a row under main, with
            // restore to the right of privacy when present.
            close.Down(main);
            main.Up(close).Down(restore).Left(tou);
            // ReSharper disable once PossibleNullReferenceException
            restore?.Up(main).Left(privacy);
            tou.Up(main).Right(privacy);
            privacy.Up(main).Right(restore).Left(tou);

            Navigation.Default = close;
            Navigation.UpdateTopology();
        }

        private void CreateTwoButtonDialogNavigation()
        {
            Navigation.Deselect();
            Navigation.Clear();

            // Close sits above a row of two buttons, and focus starts on the left button.
            var close = Navigation.Add(dialogsView.CloseButton.ButtonComponent);
            var dialog = dialogsView.GetDialog<TwoButtonDialog>();
            var left = Navigation.Add(dialog.MainButton.ButtonComponent);
            var right = Navigation.Add(dialog.RightButton.ButtonComponent);

            close.Down(left);
            left.Right(right).Up(close);
            right.Left(left).Up(close);

            Navigation.Default = left;
            Navigation.UpdateTopology();
        }

        /// <summary>
        /// Builds the route dashboard graph. It searches the whole screen rather than Content and
        /// returns false when no desktop route view exists or it is hidden, so CreateRaceNavigation
        /// gets its turn.
        /// </summary>
        private bool CreateRouteNavigation()
        {
            var routeDashboard = transform.GetComponentInChildren<RouteDashboardViewDesktop>();
            if (routeDashboard == null || routeDashboard.HiddenInHierarchy)
            {
                return false;
            }
            Navigation.Clear();

            var routeDetail = routeDashboard.RouteDetailView;
            var challenges = routeDashboard.ChallengesView;
            var recommendations = routeDashboard.RecommendedRoutesView;

            (var connect, var settings, var signUp, var menu, var type, var sportProfile)
                = GetBaseNodes();
            (var download, var change) = GetRouteNodes(routeDetail);
            (var previousNode, var nextNode, var join) = GetChallengesNodes(challenges);
            (var recommendationPrev, var recommendationNext, var recommendedRoute) =
                GetRecommendationNodes(recommendations);

            // WorkoutButton is left out on tvOS, so every link that uses workout falls back
            // through ?? chains.
            var trainingMode = Navigation.Add(routeDashboard.TrainingModeToggleBar.SelectableComponent);
            var workout = PeldaRia.BuildConfig.IsTvOs ? null : Navigation.Add(WorkoutButton.ButtonComponent);
            (var edit, var watch) = GetVirtualPartnersNodes(routeDashboard);
            var start = Navigation.Add(routeDashboard.StartButton.ButtonComponent);

            type.PushToEnd();
            Navigation.Default = start;

            // These fallback chains pick the nearest existing neighbour. Example: with no
            // challenges, previous, next and join are null, so leftFromRoute is connect, and
            // rightFromRoute is download if visible, else signUp, else menu.
            var leftFromRoute = nextNode ?? join ?? previousNode ?? connect;
            var rightFromRoute = previousNode ?? join ?? nextNode ?? download ?? signUp ?? menu;

            Node secondLeftFromRoute = null;
            // For a sport profile other than Running or Cycling, secondLeftFromRoute stays null.
            // In that case change, training mode, watch and start get no links from these helpers.
            if (Controller.SelectedSportProfile == SportProfile.Running)
            {
                secondLeftFromRoute = SetRunningDashboardNavigation(
                    connect,
                    settings,
                    menu,
                    type,
                    sportProfile,
                    download,
                    change,
                    trainingMode,
                    watch,
                    start,
                    leftFromRoute,
                    rightFromRoute
                );
            }
            else if (Controller.SelectedSportProfile == SportProfile.Cycling)
            {
                secondLeftFromRoute = SetCyclingDashboardNavigation(
                    connect,
                    settings,
                    menu,
                    type,
                    sportProfile,
                    download,
                    change,
                    join,
                    recommendationPrev,
                    recommendationNext,
                    recommendedRoute,
                    workout,
                    trainingMode,
                    edit,
                    watch,
                    start,
                    leftFromRoute,
                    rightFromRoute
                );
            }

            // The top row wraps horizontally: connect, settings, sign-up if shown, menu, then back
            // to connect. Up from connect and settings wraps to start at the bottom.
            connect.Left(menu).Right(settings).Down(download ?? change).Up(start);
            settings.Left(connect).Right(signUp ?? menu).Down(change).Up(start);
            // secondLeftFromRoute is what the profile helper returned: watch for Running, or the
            // join / recommended / type node for Cycling.
            signUp?.Left(settings).Right(menu).Down(secondLeftFromRoute).Up(type);
            menu.Left(signUp ?? settings).Right(connect).Down(secondLeftFromRoute).Up(type);

            // Challenge controls link sideways to the route detail buttons. With download visible,
            // moving right lands on download, otherwise on change.
            var leftBottomNode = download ?? change;
            var rightBottomNode = change;
            previousNode?.Left(rightBottomNode).Right(nextNode ?? leftBottomNode).Down(join ?? start).Up(settings);
            nextNode?.Left(previousNode ?? rightBottomNode).Right(leftBottomNode).Down(join ?? start).Up(signUp ?? menu);
            // Join leads down into the recommendations when they exist, else straight to start.
            join?.Left(previousNode ?? rightBottomNode).Right(nextNode ?? leftBottomNode).Down(recommendationPrev ?? start).Up(nextNode ?? signUp ?? menu);

            // Side exits for the recommendations row: to the left the partner edit button, or
            // watch, or start; to the right watch, or the type bar.
            var watchFromLeft = edit ?? watch ?? start;
            var watchFromRight = watch ?? type;
            var rightTopNode = join ?? menu;

            recommendationPrev?.Left(watchFromLeft).Right(recommendationNext ?? watchFromRight).Down(recommendedRoute).Up(rightTopNode);
            recommendationNext?.Left(recommendationPrev ?? watchFromLeft).Right(watchFromRight).Down(recommendedRoute).Up(rightTopNode);
            // The recommended route sits under the pager buttons and leads down to start.
            recommendedRoute?.Left(recommendationPrev ?? watchFromLeft).Right(recommendationNext ?? watchFromRight).Down(start).Up(recommendationNext ?? rightTopNode);

            return true;
        }
        
        /// <summary>
        /// Running layout, with no workout, edit or recommendation nodes. routeChange,
        /// trainingMode, watch, start and type are called directly, so they must be non-null. It
        /// returns watch as the node reached going down from sign-up and menu.
        /// </summary>
        private static Node SetRunningDashboardNavigation(
            Node connect,
            Node settings,
            Node menu,
            Node type,
            Node sportProfile,
            Node routeDownload,
            Node routeChange,
            Node trainingMode,
            Node watch,
            Node start,
            Node leftFromRoute,
            Node rightFromRoute
        )
        {
            routeChange.Left(routeDownload ?? leftFromRoute).Right(watch).Down(trainingMode).Up(settings);
            routeDownload?.Left(watch).Right(routeChange).Down(trainingMode).Up(connect);
            // Both horizontal moves from the training mode bar land on watch, the only other node
            // on that row in this layout.
            trainingMode.Left(watch).Right(watch).Down(start).Up(routeChange);
            watch.Left(routeChange).Right(rightFromRoute).Down(start).Up(menu);
            // Start wraps down to settings at the top. Its left goes to the sport profile bar when
            // present, otherwise to type.
            start.Left(sportProfile ?? type).Right(type).Down(settings).Up(trainingMode);
            type.Left(start).Right(sportProfile).Down(menu).Up(watch);
            sportProfile?.Left(type).Right(start).Down(settings).Up(trainingMode);
            return watch;
        }
        
        /// <summary>
        /// Cycling layout, which includes workout, partner edit and the recommendations. It returns
        /// the node that sign-up and menu lead down to: join, else the recommended route, else
        /// type.
        /// </summary>
        private static Node SetCyclingDashboardNavigation(
            Node connect,
            Node settings,
            Node menu,
            Node type,
            Node sportProfile,
            Node routeDownload,
            Node routeChange,
            Node challengeJoin,
            Node recommendationPrev,
            Node recommendationNext,
            Node recommendedRoute,
            Node workout,
            Node trainingMode,
            Node edit,
            Node watch,
            Node start,
            Node leftFromRoute,
            Node rightFromRoute
        )
        {
            // Example: with no challenge join, a recommended route is chosen; if neither exists,
            // the type bar is used.
            var trainingRightNode = challengeJoin ?? recommendedRoute ?? type;
            var showRightNode = recommendedRoute ?? challengeJoin ?? menu;

            routeChange.Left(routeDownload ?? leftFromRoute).Right(rightFromRoute).Down(trainingMode).Up(settings);
            routeDownload?.Left(leftFromRoute).Right(routeChange).Down(trainingMode).Up(connect);
            trainingMode.Left(leftFromRoute).Right(rightFromRoute).Down(edit).Up(routeChange);
            edit?.Left(watch).Right(recommendationPrev ?? recommendedRoute ?? rightFromRoute).Down(start).Up(trainingMode);
            // Watch leads down to the sport profile bar when present, otherwise to start.
            watch.Left(recommendationNext ?? recommendedRoute ?? leftFromRoute).Right(edit ?? rightFromRoute).Down(sportProfile ?? start).Up(trainingMode);
            // Start's up link prefers the partner edit button and falls back to watch when the
            // partners view is not the cycling variant.
            start.Left(sportProfile ?? type).Right(workout ?? type).Down(settings).Up(edit ?? watch);
            workout?.Left(start).Right(type).Up(showRightNode).Down(menu);
            type.Left(workout ?? start).Right(sportProfile).Down(menu).Up(showRightNode);
            sportProfile?.Left(type).Right(start).Down(settings).Up(watch);
            return trainingRightNode;
        }

        /// <summary>
        /// Builds the races dashboard graph. It returns false when no races view exists or it is
        /// hidden. The current list page must be an OnlineRacesListView, because the cast throws
        /// otherwise.
        /// </summary>
        private bool CreateRaceNavigation()
        {
            var racesDashboard = GetOnlineRacesDashboardView();
            if (racesDashboard == null || racesDashboard.HiddenInHierarchy)
            {
                return false;
            }
            Navigation.Clear();

            var list = (OnlineRacesListView)racesDashboard.ListsPageView.GetCurrentPage();

            (var connect, var settings, var signUp, var menu, var type, var sportProfile)
                = GetBaseNodes();
            (var raceDetail, var watch) = GetRaceDetailNodes(racesDashboard);
            var routeDetail = GetRouteDetailNode(racesDashboard);
            // The invisible title button serves as the search entry point, below the top row.
            var search = Navigation.Add(racesDashboard.TitleInvisibleButton.ButtonComponent);

            (var startSort, var lengthSort, var ascending, var descending, var searchButton, var searchInput)
                = GetFilterNodes(racesDashboard);
            var create = GetCreateRaceNode(racesDashboard);
            (var eventsList, var eventsFirst, var eventsLast) = NavigationNodesFactory.GetListNodes(Navigation, list);
            var start = GetStartNode(racesDashboard);
            var workout = PeldaRia.BuildConfig.IsTvOs ? null : Navigation.Add(WorkoutButton.ButtonComponent);

            type.PushToEnd();
            // Down target for connect and settings: race detail, else route download, else start,
            // else search.
            var leftFromRight = raceDetail ?? routeDetail ?? start ?? search;
            var rightFromRight = start ?? type;

            connect.Left(menu).Right(settings).Down(leftFromRight).Up(rightFromRight);
            settings.Left(connect).Right(signUp ?? menu).Down(leftFromRight).Up(rightFromRight);
            signUp?.Left(settings).Right(menu).Down(search).Up(type);
            menu.Left(signUp ?? settings).Right(connect).Down(search).Up(type);
            // Up from the bottom row goes to create, else the last event, else the search input.
            type.Left(workout ?? start ?? sportProfile).Right(sportProfile ?? start).Down(menu).Up(create ?? eventsLast ?? searchInput);
            workout?.Left(start ?? sportProfile).Right(type).Down(menu).Up(create ?? eventsLast ?? searchInput);
            sportProfile?.Left(type).Right(start ?? type).Down(menu).Up(routeDetail ?? connect);

            // Example: with no create button and no action button, the list's bottom exit is type.
            // searchTopNode then prefers the first event, so the filter row leads down into the
            // list when it has entries.
            var firstListNavigation = create ?? start ?? type;
            var searchTopNode = eventsFirst ?? firstListNavigation;

            // Explicit null left and right leave the search title with no sideways moves.
            search.Left(null).Right(null).Down(searchInput).Up(signUp ?? menu);
            // The filter row runs left to right: start sort, length sort, ascending, descending,
            // search button, search input. Every item leads up to the search title and down to
            // searchTopNode.
            startSort.Left(raceDetail).Right(lengthSort).Down(searchTopNode).Up(search);
            lengthSort.Left(startSort).Right(ascending).Down(searchTopNode).Up(search);
            ascending.Left(lengthSort).Right(descending).Down(searchTopNode).Up(search);
            descending.Left(ascending).Right(searchButton).Down(searchTopNode).Up(search);
            searchButton.Left(descending).Right(searchInput).Down(searchTopNode).Up(search);
            searchInput.Left(searchButton).Right(signUp ?? menu).Down(searchTopNode).Up(search);

            // Links the list entries through NavigationNodesFactory, passing the race detail node,
            // the top-right node, the node below the list and the search input as their
            // neighbours.
            NavigationNodesFactory.CreateListNavigation(eventsList, raceDetail, signUp ?? menu, firstListNavigation, searchInput);

            create?.Left(start ?? type).Right(type).Down(start ?? type).Up(eventsLast ?? searchInput);

            // Below the detail column: the route download button, else start, else type.
            var leftBottomNode = routeDetail ?? start ?? type;
            raceDetail?.Left(watch).Right(eventsFirst ?? startSort).Down(leftBottomNode).Up(settings);

            watch?.Left(connect).Right(raceDetail).Down(leftBottomNode).Up(settings);
            routeDetail?.Left(connect).Right(eventsLast ?? startSort).Down(start ?? type).Up(raceDetail ?? settings);

            // Start leads up to the lowest existing node above it, trying create, last event,
            // route download, race detail and then the search input.
            var startTopNode = create ?? eventsLast ?? routeDetail ?? raceDetail ?? searchInput;
            start?.Left(sportProfile ?? type).Right(workout ?? type).Down(settings).Up(startTopNode);

            // Focus starts on the first event when the list has one, otherwise on the search
            // title.
            Navigation.Default = eventsFirst ?? search ?? menu;
            return true;
        }

        /// <summary>
        /// While the start indicator is visible, its cancel button is the only node, and this
        /// builder beats both dashboard builders in UpdateNavigation.
        /// </summary>
        private bool CreateStartIndicatorNavigation()
        {
            if (startIndicator.HiddenInHierarchy)
            {
                return false;
            }
            Navigation.Clear();

            var cancel = Navigation.Add(startIndicator.cancelButton.ButtonComponent);
            Navigation.Default = cancel;
            return true;
        }

        /// <summary>
        /// Adds the header and footer controls shared by both dashboards. The sport profile node is
        /// null when there is no toggle bar, and sign-up is null when the subscription button is
        /// inactive.
        /// </summary>
        private (
            Node connect,
            Node settings,
            Node signUp,
            Node menu,
            Node type,
            Node sportProfile
        ) GetBaseNodes()
        {
            var connect = Navigation.Add(currentValuesView.ButtonComponent);
            var settings = Navigation.Add(userView.SettingsButton.ButtonComponent);
            var menu = Navigation.Add(menuButton.ButtonComponent);
            var type = Navigation.Add(TrainingTypeToggleBar.SelectableComponent);
            var sportProfile = SportProfileToggleBar == null ? null : Navigation.Add(SportProfileToggleBar.SelectableComponent);
            var signUp = SubscriptionButton.Active ? Navigation.Add(SubscriptionButton.ButtonComponent) : null;
            return (connect, settings, signUp, menu, type, sportProfile);
        }

        /// <summary>
        /// Only the cycling partners view has an edit button, so the edit node is null for other
        /// variants. The watch button is always added.
        /// </summary>
        private (Node editButton, Node watchButton) GetVirtualPartnersNodes(RouteDashboardViewBase routeDashboardView)
        {
            Node editButton = null;
            var vpy = routeDashboardView.VirtualPartnersView as VirtualPartnersViewCycling;
            if (vpy != null)
            {
                editButton = Navigation.Add(vpy.EditButton.ButtonComponent);
            }

            var watch = Navigation.Add(routeDashboardView.VirtualPartnersView.WatchButton.ButtonComponent);
            return (editButton, watch);
        }

        /// <summary>
        /// Download appears only while its button is active in the hierarchy. Change is always
        /// added.
        /// </summary>
        private (Node download, Node change) GetRouteNodes(RouteDetailViewDesktop routeDetailView)
        {
            var download = routeDetailView.DownloadButton.ActiveInHierarchy ? Navigation.Add(routeDetailView.DownloadButton.ButtonComponent) : null;
            var change = Navigation.Add(routeDetailView.ChangeButton.ButtonComponent);
            return (download, change);
        }

        private (Node previous, Node next, Node join) GetChallengesNodes(ChallengesViewDesktop challengesView)
        {
            // With no view, no pages or an inactive view, all three nodes are null and callers
            // fall back through their ?? chains.
            if (challengesView == null || challengesView.PageView.PageCount <= 0 || !challengesView.Active)
            {
                return (null, null, null);
            }

            var previous = challengesView.PreviousButton.ActiveInHierarchy ? Navigation.Add(challengesView.PreviousButton.ButtonComponent) : null;
            var next = challengesView.NextButton.ActiveInHierarchy ? Navigation.Add(challengesView.NextButton.ButtonComponent) : null;
            // The current page must be a ChallengeView, because the cast throws otherwise. Join
            // exists only when that page's button is visible.
            var currentPageView = (ChallengeView)challengesView.PageView.GetCurrentPage();
            var join = currentPageView.JoinButton.ActiveInHierarchy ? Navigation.Add(currentPageView.JoinButton.ButtonComponent) : null;

            return (previous, next, join);
        }

        private (Node previous, Node next, Node route) GetRecommendationNodes(RecommendedRoutesViewDesktop recommendedRoutesView)
        {
            if (recommendedRoutesView == null || recommendedRoutesView.PageView.PageCount <= 0 || !recommendedRoutesView.Active)
            {
                return (null, null, null);
            }

            var previous = recommendedRoutesView.PreviousButton.ActiveInHierarchy ? Navigation.Add(recommendedRoutesView.PreviousButton.ButtonComponent) : null;
            var next = recommendedRoutesView.NextButton.ActiveInHierarchy ? Navigation.Add(recommendedRoutesView.NextButton.ButtonComponent) : null;
            var currentPageView = (RecommendedRouteViewBase)recommendedRoutesView.PageView.GetCurrentPage();
            // Whenever the pager has pages, the current page's route button is added without a
            // visibility check.
            var route = Navigation.Add(currentPageView.RouteButton);
            return (previous, next, route);
        }

        /// <summary>
        /// Null while the action button is hidden, which makes start-based links fall back to type.
        /// </summary>
        private Node GetStartNode(EventsDashboardViewDesktop view)
        {
            if (!view.ActionButton.ActiveInHierarchy)
            {
                return null;
            }

            return Navigation.Add(view.ActionButton.ButtonComponent);
        }

        private Node GetCreateRaceNode(EventsDashboardViewDesktop view)
        {
            // The create button is added unless it has been destroyed; otherwise the node is null.
            if (!view.CreateEventButton.IsDestroyed())
            {
                return Navigation.Add(view.CreateEventButton.ButtonComponent);
            }
            return null;
        }

        private (
            Node startSort,
            Node lengthSort,
            Node ascending,
            Node descending,
            Node searchButton,
            Node searchInput
        ) GetFilterNodes(EventsDashboardViewDesktop view)
        {
            var startSort = Navigation.Add(view.FilterView.StartSortButton.ButtonComponent);
            var lengthSort = Navigation.Add(view.FilterView.LengthSortButton.ButtonComponent);
            var ascending = Navigation.Add(view.FilterView.AscendingButton.ButtonComponent);
            var descending = Navigation.Add(view.FilterView.DescendingButton.ButtonComponent);
            var searchButton = Navigation.Add(view.FilterView.SearchButton.ButtonComponent);
            var searchInput = Navigation.Add(view.FilterView.SearchInput.InputFieldComponent);

            return (startSort, lengthSort, ascending, descending, searchButton, searchInput);
        }

        /// <summary>
        /// The races view's route detail contributes only its download button, and only while that
        /// button is visible.
        /// </summary>
        private Node GetRouteDetailNode(EventsDashboardViewDesktop view)
        {
            if (!view.RouteDetailView.DownloadButton.ActiveInHierarchy)
            {
                return null;
            }

            return Navigation.Add(view.RouteDetailView.DownloadButton.ButtonComponent);
        }

        private (
            Node startList,
            Node watch
        ) GetRaceDetailNodes(EventsDashboardViewBase view)
        {
            // Start-list and watch nodes are each null while their button is hidden.
            var startList = view.EventDetailView.StartListButton.ActiveInHierarchy ? Navigation.Add(view.EventDetailView.StartListButton.ButtonComponent) : null;
            var watch = view.EventDetailView.WatchButton.ActiveInHierarchy ? Navigation.Add(view.EventDetailView.WatchButton.ButtonComponent) : null;

            return (startList, watch);
        }
    }
}
