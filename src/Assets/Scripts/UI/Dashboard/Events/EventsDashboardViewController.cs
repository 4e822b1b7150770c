/*
 * Drives a dashboard that lists online events under three filters, lets the user search, sort and
 * select one, and registers, unregisters, starts or watches the selected event. Each filter's list
 * is kept in memory and refreshed through a cache with a five-minute expiry, which calls the API
 * loader when data is stale. Loading waits for server time synchronization, and a failed sync
 * shows a retry message that reruns the same path. Every list change goes through SetSearch, which
 * filters and orders all three lists, and then the selected event is looked up again by Id.
 * Registration actions share one cancellable token source, with a 60-second timeout and a Cancel
 * action on the progress dialog.
 */
#define NLOG_ALL

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.Common.Extensions;
using Caliburn.Micro;
using Sydenor.Backend.Api;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Factories;
using Sydenor.Backend.User;
using PeldaRia.Maths;
using PeldaRia.UI.Controller;
using PeldaRia.UI.FlashMessage;
using PeldaRia.UI.ListView;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Dashboard.Event {
    public class EventsDashboardViewController : ViewController, IHandle<RouteDetailRefreshedMessage>, IHandle<UserSettingsChangedMessage> {
        /// <summary>
        /// Thrown by RegisterToEvent when the event needs a password and none was given;
        /// CheckAndPerformRegisterAction catches it and opens the password dialog.
        /// </summary>
        private class PasswordRequiredException : Exception {
            public PasswordRequiredException() {
            }
        }

        private static readonly TimeSpan CacheExpirationSpan = TimeSpan.FromMinutes(5);

        /// <summary>
        /// All three filters are present from the start, so indexing by any filter never misses;
        /// lists are replaced or cleared, never removed.
        /// </summary>
        private readonly Dictionary<EventsListFilter, List<EventData>> eventData
            = new Dictionary<EventsListFilter, List<EventData>> {
                {EventsListFilter.Current, new List<EventData>()},
                {EventsListFilter.My, new List<EventData>()},
                {EventsListFilter.Upcoming, new List<EventData>()},
            };

        private EventManager eventManager;
        private RouteManager routeManager;
        private IUserManager userManager;
        /// <summary>
        /// Holds the token of startCancellationTokenSource while a registration action runs, and
        /// CancellationToken.None otherwise.
        /// </summary>
        private CancellationToken startCancellationToken;
        private CancellationTokenSource startCancellationTokenSource;
        private SportProfile activeSportProfile;

        private EventsDashboardViewBase View { get; set; }

        private RouteDetailViewController RouteDetailController =>
            View.RouteDetailView.Controller;

        [Obsolete("Not obsolete, but wrong use, see https://wiki.example/spaces/CVTKB/pages/1110016028/UI")]
        public DashboardScreenController DashboardController { get; set; }

        public EventData SelectedEvent { get; private set; }

        private UserData loggedUser => userManager.GetUser();
        public int LoggedUserId => loggedUser.Id;

        private UIFlashMessage ntpSyncFailedFlashMessage;

        private EventOrderType orderType = EventOrderType.StartTime;
        private EventOrder order;
        private EventsListFilter currentFilter = EventsListFilter.Current;
        /// <summary>
        /// Reads a filter's list from eventData through LoadFromMemory and fetches fresh data
        /// through LoadEventsFromApi once the five-minute span has passed.
        /// </summary>
        private CacheSync<EventsListFilter, List<EventData>> eventCache;
        /// <summary>
        /// The last search keyword; it is kept so that reordering and reloading apply the same
        /// filter again.
        /// </summary>
        private string currentSearch;

        protected override void Awake() {
            base.Awake();
            View = GetComponent<EventsDashboardViewBase>();
            eventManager = IoC.Get<EventManager>();
            routeManager = IoC.Get<RouteManager>();
            userManager = IoC.Get<IUserManager>();
            // Fixed here and replaced only when settings change to another profile;
            // LoadEventsFromApi builds its API filter from it.
            activeSportProfile = userManager.GetSettings().SelectedSportProfile;
            eventCache = new CacheSync<EventsListFilter, List<EventData>>(
                LoadFromMemory,
                LoadEventsFromApi,
                CacheExpirationSpan
            );
        }

        private List<EventData> LoadFromMemory(EventsListFilter filter) => eventData[filter];

        protected override void Start() {
            base.Start();
            // Each list gets its own data source, but all three share the user's Id, this
            // controller and the unit system.
            View.CurrentEventsList.DataSource = new EventsDataSource(loggedUser.Id, this, loggedUser.UnitSystem);
            View.MyEventsList.DataSource = new EventsDataSource(loggedUser.Id, this, loggedUser.UnitSystem);
            View.UpcomingEventsList.DataSource = new EventsDataSource(loggedUser.Id, this, loggedUser.UnitSystem);
            SynchronizeTimeOrLoad();

            var watchButton = View.EventDetailView.WatchButton;
            // The button is disabled while watching starts so repeated clicks cannot start it
            // twice; it is re-enabled only if it still exists after the await.
            watchButton.OnClick.AddListener(async delegate {
                if (SelectedEvent == null) {
                    return;
                }
                watchButton.Interactable = false;
                await DashboardController.StartWatching(SelectedEvent);
                if (!watchButton.IsDestroyed()) {
                    watchButton.Interactable = true;
                }
            });
        }

        /// <summary>
        /// Entry point for loading and the retry action of the sync-failed message. Events load
        /// only once server time is synchronized; otherwise it starts synchronization and waits for
        /// the finished event.
        /// </summary>
        public void SynchronizeTimeOrLoad() {
            if (IsDestroyed || View.IsDestroyed() || !isActiveAndEnabled) {
                return;
            }
            HideNtpSyncFailedMessage();
            if (eventManager.ServerTimeSynchronized) {
                ReloadEvents();
            } else {
                View.SetWaiting(true);
                // Subscribed here and removed in the handler and in OnDestroy, so each sync
                // attempt is handled once.
                eventManager.ServerTimeSynchronizationFinished += EventManagerServerTimeSynchronizationFinished;
                eventManager.StartServerTimeSynchronization();
            }
        }

        private void EventManagerServerTimeSynchronizationFinished(object sender, bool syncSuccess) {
            // Unsubscribing first makes the handler fire once per attempt, even when the retry
            // subscribes again.
            eventManager.ServerTimeSynchronizationFinished -= EventManagerServerTimeSynchronizationFinished;
            if (IsDestroyed || View.IsDestroyed()) {
                return;
            }
            View.SetWaiting(false);
            if (syncSuccess) {
                // On success this calls SynchronizeTimeOrLoad again; time is now synchronized, so
                // it goes straight to ReloadEvents.
                SynchronizeTimeOrLoad();
            } else {
                ShowSyncFailedFlashMessage();
            }
        }

        private void ShowSyncFailedFlashMessage() {
            // A new message is created only when none is shown, so repeated failures do not stack
            // messages.
            if (ntpSyncFailedFlashMessage == null || ntpSyncFailedFlashMessage.Hidden) {
                ntpSyncFailedFlashMessage = FlashMessageFactory.CreateActionMessage(
                    I18n.Other.Get("netMultiplayerConnectionFail"),
                    I18n.Other.Get("netMultiplayerRetry"),
                    SynchronizeTimeOrLoad
                );
                ntpSyncFailedFlashMessage.Type = FlashMessageType.Warning;
                ntpSyncFailedFlashMessage.Show();
            }
        }

        private void HideNtpSyncFailedMessage() {
            if (ntpSyncFailedFlashMessage != null) {
                ntpSyncFailedFlashMessage.Hide();
                // Clearing the reference lets the next failure create a fresh message.
                ntpSyncFailedFlashMessage = null;
            }
        }

        /// <summary>
        /// Shows whatever the cache holds for the current filter at once, then fetches fresh data
        /// if it has expired.
        /// </summary>
        private async void ReloadEvents() {
            bool dataExpired = eventCache.IsExpired(currentFilter);
            UpdateEvents(eventCache.Get(currentFilter));
            if (dataExpired) {
                View.SetWaiting(true);
                // The filter is captured before the await because the user may switch filters
                // while the request runs.
                EventsListFilter oldFilter = currentFilter;
                var data = await eventCache.GetFreshAsync(currentFilter, CancellationToken.None);
                if (View.IsDestroyed() || !isActiveAndEnabled) {
                    return;
                }
                /* Don't stop displaying waiting indicator when NTP synchronization failed
                 * because it would display empty list and no network connection error. */
                if (eventManager.ServerTimeSynchronized) {
                    View.SetWaiting(false);
                }
                // UpdateEvents writes into the slot of the current filter, so data that arrives
                // after a switch is dropped instead of landing under the wrong filter.
                if (oldFilter == currentFilter) {
                    UpdateEvents(data);
                }
            }
            else {
                View.SetWaiting(false);
            }
        }

        /// <summary>
        /// Any failure is logged and turned into an empty list, and a null result also becomes
        /// empty, so callers never see an exception or null from here.
        /// </summary>
        private async Task<List<EventData>> LoadEventsFromApi(
            EventsListFilter filterType,
            CancellationToken token
        ) {
            try {
                var apiFilter = ApiOnlineRaceStatusHelper.CreateFilterFor(
                    filterType,
                    activeSportProfile
                );
                var events = await eventManager.GetEventsFromApi(apiFilter, token);
                return events ?? new List<EventData>();
            }
            catch (Exception e) {
                log.Warn(e, "Error when getting race list");
                return new List<EventData>();
            }
        }

        /// <summary>
        /// Stores the list under the current filter, refreshes the selection, rebuilds every list
        /// through SetSearch and then restores scroll and focus.
        /// </summary>
        private void UpdateEvents(List<EventData> events) {
            events ??= new List<EventData>();
            eventData[currentFilter] = events;

            UpdateSelectedEvent();
            var dashboardScreenDesktop = DashboardController.View as DashboardScreenDesktop;
            // The focused item's Id is read before SetSearch replaces the list data, since
            // afterwards the old item views no longer match.
            var focusedEventId = GetLastFocusedEventItemId(dashboardScreenDesktop);
            SetSearch(currentSearch);
            StartCoroutine(ScrollAndUpdateNavigationInNextFrame(dashboardScreenDesktop, focusedEventId));
        }

        /// <summary>
        /// Returns -1 when the screen is not the desktop variant or the selected element is not
        /// inside an event list item.
        /// </summary>
        private static int GetLastFocusedEventItemId(DashboardScreenDesktop dashboardScreenDesktop) {
            int focusedEventId = -1;
            if (dashboardScreenDesktop != null) {
                var eventListItem = dashboardScreenDesktop.Navigation.Selected.Rect.GetComponentInParent<EventListItemView>();
                focusedEventId = eventListItem != null ? eventListItem.Id : -1;
            }
            return focusedEventId;
        }

        /// <summary>
        /// Scrolls to the previously focused event right away, then waits one frame so the rebuilt
        /// list has laid out its items before navigation and selection are updated.
        /// </summary>
        private IEnumerator ScrollAndUpdateNavigationInNextFrame(
            DashboardScreenDesktop dashboardScreenDesktop,
            int focusedEventId
        ) {
            var currentList = (OnlineRacesListView) View.ListsPageView.GetCurrentPage();
            // Finds the event by Id in the new data; an Id of -1, or an event no longer in the
            // list, gives -1 and skips scrolling.
            int indexOfFocusedEvent = currentList.Controller.Data.Select(data => data.Id).IndexOf(focusedEventId);
            if (indexOfFocusedEvent > -1) {
                var focusedEventPath = new ListViewPath(0, indexOfFocusedEvent);
                currentList.ScrollToPath(focusedEventPath, 0.5f, false);
            }
            yield return null;
            if (dashboardScreenDesktop != null) {
                UpdateNavigationTopology();
                if (indexOfFocusedEvent > -1 && EventSystem.current != null) {
                    var focusedEventPath = new ListViewPath(0, indexOfFocusedEvent);
                    var focusedEventView = currentList.GetVisibleItem(focusedEventPath);
                    // If the item is not visible the view is null and selection is cleared instead
                    // of pointing at a stale object.
                    EventSystem.current.SetSelectedGameObject(
                        focusedEventView?.SelectableComponent.gameObject
                    );
                }
            }
        }

        public void CreateEvent() {
            Application.OpenURL(SydenorUris.GetUrlForCreateOnlineRace(loggedUser.Username));
        }

        /// <summary>
        /// Public entry without a password; the password dialog later calls
        /// ActionButtonClickedInternal with the entered password.
        /// </summary>
        public void ActionButtonClicked() {
            ActionButtonClickedInternal(null);
        }

        /// <summary>
        /// The button stays disabled for the whole action. The training screen opens only when
        /// CheckAndPerformRegisterAction returns true; the finally block re-enables the button and
        /// reloads the view either way.
        /// </summary>
        private async void ActionButtonClickedInternal(string password) {
            if (SelectedEvent == null) {
                return;
            }
            View.ActionButton.Interactable = false;
            try {
                if (!await CheckAndPerformRegisterAction(password)) {
                    return;
                }
                await DashboardController.CheckAndShowTrainingScreen(SelectedEvent);
            } finally {
                if (!View.IsDestroyed()) {
                    View.ActionButton.Interactable = true;
                    View.ReloadData();
                }
            }
        }

        /// <summary>
        /// Returns true only when the event can be entered now: it is Entering, or it starts within
        /// 90 seconds, including any time after the start. For example, a start 60 s away gives 60
        /// &lt; 90, so the user is registered if needed and true is returned. A start 600 s away
        /// toggles registration instead and returns false. Every exception is handled here and
        /// turned into false.
        /// </summary>
        private async Task<bool> CheckAndPerformRegisterAction(string password) {
            // A fresh source per action, so the whole action is cancelled after 60 seconds or when
            // CancelStart is called.
            startCancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(60));
            startCancellationToken = startCancellationTokenSource.Token;
            try {
                await SyncTimeIfNeeded(startCancellationToken);
                if (SelectedEvent.Status == EventStatus.Entering
                    || (SelectedEvent.StartTimeUtc - eventManager.ServerTimeUtc).TotalSeconds < 90f
                ) {
                    if (!SelectedEvent.IsUserRegistered(LoggedUserId)) {
                        await RegisterToEvent(startCancellationToken, password);
                    }
                    return true;
                } else if (SelectedEvent.IsUserRegistered(LoggedUserId)) {
                    await UnregisterFromEvent(startCancellationToken);
                } else {
                    await RegisterToEvent(startCancellationToken, password);
                }
                return false;
            } catch (PasswordRequiredException) {
                // The dialog's submit runs the whole action again with the password, so the checks
                // are repeated with it.
                DashboardController.ShowEventPasswordDialog().SubmitPasswordAction =
                    ActionButtonClickedInternal;
                return false;
            } catch (EnterTrainingOrWatchException e) {
                var message = FlashMessageFactory.CreateError(
                    e.LocalizedDescription,
                    FlashMessageLocation.Bottom,
                    6
                );
                message.Show();
                return false;
            } catch (OperationCanceledException) {
                return false;
            } catch (ApiErrorException e)
            {
                var message = FlashMessageFactory.CreateError(
                    e.Message,
                    FlashMessageLocation.Bottom,
                    6
                );
                message.Show();
                return false;
            } catch (Exception e) {
                log.Warn(e, "Online race action button error: " + e.Message);
                return false;
            } finally {
                // Runs on every outcome: the token is released, progress is hidden and the detail
                // view is refreshed from the updated lists.
                ReleaseStartCancellationTokenSource();
                DashboardController.HideProgress();
                if (!View.IsDestroyed()) {
                    UpdateSelectedEvent();
                }
            }
        }

        /// <summary>
        /// After release CancelStart finds no source and does nothing, and the token field goes
        /// back to None.
        /// </summary>
        private void ReleaseStartCancellationTokenSource() {
            log.Info("Releasing token");
            startCancellationTokenSource?.Dispose();
            startCancellationTokenSource = null;
            startCancellationToken = CancellationToken.None;
        }

        private async Task RegisterToEvent(CancellationToken cancellationToken, string password = null) {
            // Seconds since the start are compared with the allowed late start; for example, 120 s
            // after the start with 60 allowed gives 120 > 60, so entry is refused.
            if ((eventManager.ServerTimeUtc - SelectedEvent.StartTimeUtc).TotalSeconds > SelectedEvent.AllowedLateStartSeconds) {
                throw new EnterTrainingOrWatchException(
                    FailReason.OnlineRaceCheckFailed,
                    $"Late start not allowed {SelectedEvent.AllowedLateStartSeconds} after race start",
                    I18n.Dashboard.Get("onlineRaceLateStartNotAllowedErrorMessage")
                );
            }
            if (SelectedEvent.PasswordRequired && password == null) {
                throw new PasswordRequiredException();
            }
            if (SelectedEvent.IsInAppRegistrationPossible()) {
                DashboardController.ShowProgress(CancelStart);
                DashboardController.SetProgressLabel(I18n.Dashboard.Get("onlineRaceRegisteringProgressLabel"));
                await eventManager.Register(SelectedEvent, password, cancellationToken);
                // Register may finish without observing the token; this check makes a late cancel
                // stop the local updates below.
                cancellationToken.ThrowIfCancellationRequested();

                // Local lists are updated to match the server so the My list and racer count
                // change without a reload; the checks avoid duplicates.
                if (!SelectedEvent.RacerIds.Contains(loggedUser.Id)) {
                    SelectedEvent.RacerIds.Add(loggedUser.Id);
                }
                var list = eventData[EventsListFilter.My];
                if (!list.Exists(eventData => eventData.Id == SelectedEvent.Id)) {
                    list.Add(SelectedEvent);
                }
                
                if (!View.IsDestroyed() && SelectedEvent != null) {
                    View.MyEventsList.Controller.AddItem(SelectedEvent);
                }
            } else {
                // External registration needs a browser, so on tvOS an error message is shown
                // instead.
                if (AppConfig.TvOsOrEditorTvOs) {
                    throw new EnterTrainingOrWatchException(
                        FailReason.TvOsNoWeb,
                        "Race " + SelectedEvent.Name + " needs external registration, "
                                                     + "web not supported on tvOS",
                        I18n.Dashboard.Get("tvOsOnlineRaceExternalRegistrationMessage",
                            SelectedEvent.Name)
                    );
                }
                Application.OpenURL(SelectedEvent.ExternalRegistrationUrl);
            }
        }

        /// <summary>
        /// Does nothing for events that can only be handled externally; otherwise it mirrors
        /// RegisterToEvent by removing the user locally after the server call.
        /// </summary>
        private async Task UnregisterFromEvent(CancellationToken cancellationToken) {
            if (!SelectedEvent.IsInAppRegistrationPossible()) {
                return;
            }
            DashboardController.ShowProgress(CancelStart);
            DashboardController.SetProgressLabel(I18n.Dashboard.Get("onlineRaceCancelingRegistrationProgressLabel"));
            await eventManager.Unregister(SelectedEvent, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            SelectedEvent.RacerIds.Remove(loggedUser.Id);
            eventData[EventsListFilter.My].RemoveAll(race => race.Id == SelectedEvent.Id);
            if (!View.IsDestroyed() && SelectedEvent != null) {
                View.MyEventsList.Controller.RemoveItem(SelectedEvent);
            }
        }

        /// <summary>
        /// Throws when synchronization does not succeed, so the caller shows a connection error
        /// instead of comparing against unsynchronized time.
        /// </summary>
        private async Task SyncTimeIfNeeded(CancellationToken cancellationToken) {
            if (eventManager.ServerTimeSynchronized) {
                return;
            }
            HideNtpSyncFailedMessage();
            DashboardController.ShowProgress(CancelStart);
            DashboardController.SetProgressLabel(I18n.Dashboard.Get("onlineRaceSynchronizingTimeProgressLabel"));
            await eventManager.SynchronizeServerTimeAsync();
            cancellationToken.ThrowIfCancellationRequested();
            if (!eventManager.ServerTimeSynchronized) {
                throw new EnterTrainingOrWatchException(
                    FailReason.OnlineRaceCheckFailed,
                    "Server time not synchronized.",
                    I18n.Other.Get("netMultiplayerConnectionFail")
                );
            }
        }

        /// <summary>
        /// Called from the progress dialog; it has no effect when no action is running.
        /// </summary>
        private void CancelStart() {
            startCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// The lists may hold new objects after a reload, so the selection is looked up again by
        /// Id; if the event has gone, the selection becomes null and the detail view is left as it
        /// was.
        /// </summary>
        private void UpdateSelectedEvent() {
            View.CurrentEventsList.UpdateVisibleItems();
            View.MyEventsList.UpdateVisibleItems();
            View.UpcomingEventsList.UpdateVisibleItems();
            if (SelectedEvent != null) {
                SelectedEvent = GetEvent(SelectedEvent.Id);
            }
            if (SelectedEvent != null) {
                SelectedEventChanged(SelectedEvent);
            }
        }

        private EventData GetEvent(int id) {
            // Searches all three lists; an event present in several lists matches its first
            // occurrence.
            return eventData.SelectMany(kv => kv.Value).FirstOrDefault(r => r.Id == id);
        }

        /// <summary>
        /// Events that are exclusive and start within seven days come first, then events the user
        /// registered for within seven days, then the rest by start time or distance. Only this
        /// last key follows the ascending or descending setting; the two priority keys always put
        /// matches first.
        /// </summary>
        private List<EventData> OrderList(List<EventData> list) {
            var nowPlusSevenDays = DateTime.UtcNow.AddDays(7);
            if (order == EventOrder.Ascending) {
                return list
                    .OrderByDescending(r => r.IsExclusive && r.StartTimeUtc <= nowPlusSevenDays ? 1 : 0)
                    .ThenByDescending(r => r.IsUserRegistered(LoggedUserId) && r.StartTimeUtc <= nowPlusSevenDays ? 1 : 0)
                    .ThenBy(r => orderType == EventOrderType.StartTime ? r.StartTimeUtc.Ticks : r.Distance)
                    .ToList();
            } else {
                return list
                    .OrderByDescending(r => r.IsExclusive && r.StartTimeUtc <= nowPlusSevenDays ? 1 : 0)
                    .ThenByDescending(r => r.IsUserRegistered(LoggedUserId) && r.StartTimeUtc <= nowPlusSevenDays ? 1 : 0)
                    .ThenByDescending(r => orderType == EventOrderType.StartTime ? r.StartTimeUtc.Ticks : r.Distance)
                    .ToList();
            }
        }

        public void SetOrder(EventOrder order) {
            this.order = order;
            SetSearch(currentSearch);
        }

        public void SetOrderType(EventOrderType orderType) {
            this.orderType = orderType;
            SetSearch(currentSearch);
        }

        /// <summary>
        /// Null or empty shows every event. Otherwise each list keeps names containing the keyword
        /// in any letter case, then it is ordered again.
        /// </summary>
        public void SetSearch(string keyword) {
            currentSearch = keyword;
            if (string.IsNullOrEmpty(keyword)) {
                View.CurrentEventsList.Controller.Data = OrderList(eventData[EventsListFilter.Current]);
                View.MyEventsList.Controller.Data = OrderList(eventData[EventsListFilter.My]);
                View.UpcomingEventsList.Controller.Data = OrderList(eventData[EventsListFilter.Upcoming]);
            }
            else {
                View.CurrentEventsList.Controller.Data = OrderList(eventData[EventsListFilter.Current]
                    .Where(r => r.Name.ToLower().Contains(keyword.ToLower())).ToList());
                View.MyEventsList.Controller.Data = OrderList(eventData[EventsListFilter.My]
                    .Where(r => r.Name.ToLower().Contains(keyword.ToLower())).ToList());
                View.UpcomingEventsList.Controller.Data = OrderList(eventData[EventsListFilter.Upcoming]
                    .Where(r => r.Name.ToLower().Contains(keyword.ToLower())).ToList());
            }
        }

        /// <summary>
        /// Steps through the keys in the order the dictionary gives them, clamped to indexes 0 to
        /// 2, so moving past the last filter stays on it.
        /// </summary>
        public void NextEventFilter() {
            List<EventsListFilter> filterTypes = eventData.Keys.ToList();
            int nextIndex = VTMath.Clamp(filterTypes.IndexOf(currentFilter) + 1, 0, 2);
            currentFilter = filterTypes[nextIndex];
            ReloadEvents();
        }

        public void PreviousEventFilter() {
            List<EventsListFilter> filterTypes = eventData.Keys.ToList();
            // Clamping at 0 keeps the first filter selected; for example, index 0 minus 1 gives
            // -1, clamped back to 0.
            int nextIndex = VTMath.Clamp(filterTypes.IndexOf(currentFilter) - 1, 0, 2);
            currentFilter = filterTypes[nextIndex];
            ReloadEvents();
        }

        /// <summary>
        /// Server-synchronized time, used where an event's start must be compared with the server
        /// clock.
        /// </summary>
        public DateTime ServerTimeUtc => eventManager.ServerTimeUtc;

        /// <summary>
        /// Fills the detail view and route panels for the given event; null only clears the
        /// selection.
        /// </summary>
        public void SelectedEventChanged(EventData eventData) {
            SelectedEvent = eventData;
            if (SelectedEvent == null) {
                return;
            }
            bool runningOrEnteringTimeouted = eventData.Status == EventStatus.Running 
                                              || eventData.Status == EventStatus.Entering;
            View.EventDetailView.Set(
                eventData.Name,
                eventData.Type,
                eventData.OwnerName,
                eventData.StartTimeUtc,
                eventData.RacerIds.Count,
                eventData.PasswordRequired,
                eventData.SmartTrainersOnly,
                runningOrEnteringTimeouted
            );
            View.RouteDetailView.SetLaps(eventData.Laps);
            RouteInfoData routeInfoData = routeManager.GetRouteInfo(eventData.RouteId);
            if (routeInfoData != null) {
                RouteDetailController.SetInfoData(routeInfoData, loggedUser.UnitSystem);
                DashboardController.SetRoute(routeInfoData);
            }
            RouteDetailData routeDetailData = routeManager.GetRouteDetail(eventData.RouteId);
            // When route details are not loaded yet, a waiting indicator is shown;
            // Handle(RouteDetailRefreshedMessage) fills them in later.
            if (routeDetailData == null) {
                View.RouteDetailView.SetWaitingIndicator(true);
            } else {
                RouteDetailController.SetDetailData(routeDetailData, loggedUser.UnitSystem);
            }
            // Unity cannot start a coroutine on an inactive object, so the navigation update is
            // skipped then.
            if (gameObject.activeInHierarchy) {
                StartCoroutine(UpdateNavigationTopologyInNextFrame());
            }
        }

        /// <summary>
        /// Waits one frame so the detail view has laid out before navigation is rebuilt.
        /// </summary>
        private IEnumerator UpdateNavigationTopologyInNextFrame() {
            yield return null;
            UpdateNavigationTopology();
        }

        private void UpdateNavigationTopology() {
            DashboardController.View.UpdateNavigation();
        }

        /// <summary>
        /// Receives route details that finished loading and shows them, then rebuilds navigation
        /// for the changed layout.
        /// </summary>
        public void Handle(RouteDetailRefreshedMessage message) {
            if (IsDestroyed) {
                return;
            }
            RouteDetailController.SetDetailData(message.RouteDetail, loggedUser.UnitSystem);
            UpdateNavigationTopology();
        }

        /// <summary>
        /// Removes the sync handler, stops synchronization and hides the failure message so none of
        /// them outlive this controller.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
            if (eventManager != null) {
                eventManager.ServerTimeSynchronizationFinished -= EventManagerServerTimeSynchronizationFinished;
                eventManager.StopServerTimeSynchronization();
            }
            if (ntpSyncFailedFlashMessage != null) {
                ntpSyncFailedFlashMessage.Hide();
                ntpSyncFailedFlashMessage = null;
            }
        }

        /// <summary>
        /// Ignores missing data or an unchanged profile. On a new profile every filter's cache is
        /// marked expired and its list cleared, so ReloadEvents shows an empty list and fetches
        /// data for the new profile.
        /// </summary>
        public void Handle(UserSettingsChangedMessage message) {
            if (message?.Data == null || message.Data.SelectedSportProfile == activeSportProfile) {
                return;
            }
            activeSportProfile = message.Data.SelectedSportProfile;
            eventCache.SetExpiredAll();
            eventData.Apply(kv => kv.Value.Clear());
            ReloadEvents();
        }
    }
}
