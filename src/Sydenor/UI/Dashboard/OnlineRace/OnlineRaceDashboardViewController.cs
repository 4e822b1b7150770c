/*
 * Drives an online-race dashboard: it loads race lists for three filters (current, my, upcoming),
 * shows and orders them, and lets the user register, unregister, watch or enter the selected race.
 * Race lists are cached per filter in memory, with a five-minute expiry before a fresh API fetch.
 * Loading and the action button both depend on server time being synchronized first, so a sync is
 * started or awaited before any time-based decision. Register and unregister update the in-memory
 * lists and the "my races" list view directly instead of refetching. Route detail arriving later
 * and sport-profile changes are picked up through the two handled messages.
 */
using Sydenor.Backend.Event;
using Sydenor.Backend.Api;
using Sydenor.Backend.OnlineRace;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Factories;
using PeldaRia;
using PeldaRia.Maths;
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using PeldaRia.UI.ListView;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.Common.Extensions;
using Caliburn.Micro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public class OnlineRacesDashboardViewController: PeldaRia.UI.Controller.ViewController,
        IHandle<RouteDetailRefreshedMessage>,
        IHandle<UserSettingsChangedMessage>
    {
        /// <summary>
        /// Rebuilds the dashboard's navigation graph; called after list contents or the detail
        /// panel change, so that focus moves between the new items.
        /// </summary>
        private void UpdateNavigationTopology()
        {
            DashboardController.View.UpdateNavigation();
        }

        /// <summary>
        /// How long a filter's cached race list counts as fresh before ReloadRaces fetches it again
        /// from the API.
        /// </summary>
        private static readonly TimeSpan CacheExpirationSpan = TimeSpan.FromMinutes(5);

        private OnlineRacesDashboardViewBase View { get; set; }

        private OnlineRaceManager raceManager;
        private RouteManager routeManager;
        
        private UserData loggedUser;
        /// <summary>
        /// Token of startCancellationTokenSource, kept alongside it for the register flow; reset to
        /// CancellationToken.None when the source is released.
        /// </summary>
        private CancellationToken startCancellationToken;
        /// <summary>
        /// Created per action-button press with a 60-second timeout and cancelled early by
        /// CancelStart from the progress dialog; null when no action is running.
        /// </summary>
        private CancellationTokenSource startCancellationTokenSource;

        private SportProfile activeSportProfile;
        
        /// <summary>
        /// The retry warning shown when time sync fails; kept so that it is shown at most once at a
        /// time and can be hidden on retry or destroy.
        /// </summary>
        private UIFlashMessage ntpSyncFailedFlashMessage;

        private OnlineRaceOrderType orderType;
        private OnlineRaceOrder order;

        /// <summary>
        /// Filter whose list is being shown; NextRaceFilter and PreviousRaceFilter change it, and
        /// ReloadRaces uses it to decide which list a fetch result belongs to.
        /// </summary>
        private OnlineRacesListFilter currentFilter;
        private CacheSync<OnlineRacesListFilter, List<EventData>> raceCache;

        private RouteDetailViewController RouteDetailController => View.RouteDetailView.Controller;

        /// <summary>
        /// In-memory race lists, one per filter; the cache reads from here, UpdateRaces replaces a
        /// filter's list, and register/unregister add to or remove from the My list in place.
        /// </summary>
        private readonly Dictionary<OnlineRacesListFilter, List<EventData>> raceData = new Dictionary<OnlineRacesListFilter,List<EventData>>()
        {
            { OnlineRacesListFilter.Current, new List<EventData>() },
            { OnlineRacesListFilter.My, new List<EventData>() },
            { OnlineRacesListFilter.Upcoming, new List<EventData>() },
        };
        
        [Obsolete("Not obsolete, but wrong use, see https://wiki.example/ui")]
        public DashboardScreenController DashboardController { get; set; }

        public EventData SelectedRace { get; private set; }

        public int LoggedUserId => loggedUser.Id;

        public DateTime ServerTimeUtc => raceManager.ServerTimeUtc;

        /// <summary>
        /// Resolves the managers from the IoC container and captures the logged-in user and sport
        /// profile once; the sport profile later changes only through
        /// Handle(UserSettingsChangedMessage).
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            View = GetComponent<OnlineRacesDashboardViewBase>();
            raceManager = IoC.Get<OnlineRaceManager>();
            routeManager = IoC.Get<RouteManager>();

            var userManager = IoC.Get<IUserManager>();
            loggedUser = userManager.GetUser();
            activeSportProfile = userManager.GetSettings().SelectedSportProfile;

            // The cache serves LoadFromMemory while an entry is fresh and LoadRaceFromApi once it
            // has expired, using the five-minute span.
            raceCache = new CacheSync<OnlineRacesListFilter,List<EventData>>(
                fromCache: LoadFromMemory, 
                fromApiAsync: LoadRaceFromApi,
                CacheExpirationSpan);
        }

        private class PasswordRequiredException : Exception
        {
        }

        /// <summary>
        /// Cache read path: returns the list held in raceData for the filter, which may be empty
        /// before the first fetch or after a profile change.
        /// </summary>
        private List<EventData> LoadFromMemory(OnlineRacesListFilter filter)
        {
            return raceData[filter];
        }
        
        protected override void Start()
        {
            base.Start();
            
            // Each list view gets its own data source built from the user id, this controller and
            // the user's unit system.
            View.CurrentRacesList.DataSource = new OnlineRacesDataSource(loggedUser.Id, this, loggedUser.UnitSystem);
            View.MyRacesList.DataSource = new OnlineRacesDataSource(loggedUser.Id, this, loggedUser.UnitSystem);
            View.UpcomingRacesList.DataSource = new OnlineRacesDataSource(loggedUser.Id, this, loggedUser.UnitSystem);

            // Loading the races is deferred behind time sync, because ordering and the action
            // button compare race start times with server time.
            SynchronizeTimeOrLoad();

            var watchButton = View.RaceDetailView.WatchButton;
            watchButton.OnClick.AddListener(async () => 
            {
                // Nothing is selected yet, so there is nothing to watch.
                if (SelectedRace == null)
                {
                    return;
                }
                // The button stays disabled while watching starts, which prevents a second start
                // from repeated clicks.
                watchButton.Interactable = false;
                await DashboardController.StartWatching(SelectedRace);
                // The await may outlive the button, so it is re-enabled only if it still exists.
                if (!watchButton.IsDestroyed())
                {
                    watchButton.Interactable = true;
                }
            });
        }
    
        /// <summary>
        /// Entry point for loading, also used as the retry callback of the sync-failed message: it
        /// loads at once if server time is known, otherwise it shows waiting, subscribes to the
        /// sync-finished event and starts a sync.
        /// </summary>
        public void SynchronizeTimeOrLoad()
        {
            // Retry may be clicked after the view is gone or inactive, so nothing is done in that
            // state.
            if (IsDestroyed || View.IsDestroyed() || !isActiveAndEnabled)
            {
                return;
            }
            
            HideNtpSyncFailedMessage();
            
            if (raceManager.ServerTimeSynchronized)
            {
                ReloadRaces();
            }
            else
            {
                View.SetWaiting(true);
                // Subscribing before starting the sync ensures a sync that finishes immediately
                // still reaches the handler.
                raceManager.ServerTimeSynchronizationFinished += RaceManager_ServerTimeSynchronizationFinished;
                raceManager.StartServerTimeSynchronization();
            }
        }

        /// <summary>
        /// One-shot handler: it unsubscribes itself first, so each StartServerTimeSynchronization
        /// call gives at most one callback here.
        /// </summary>
        private void RaceManager_ServerTimeSynchronizationFinished(object sender, bool syncSuccess)
        {
            raceManager.ServerTimeSynchronizationFinished -= RaceManager_ServerTimeSynchronizationFinished;
            
            if (IsDestroyed || View.IsDestroyed())
            {
                return;
            }
            
            View.SetWaiting(false);
            if (syncSuccess)
            {
                // Re-enters SynchronizeTimeOrLoad, which now sees a synchronized clock and calls
                // ReloadRaces.
                SynchronizeTimeOrLoad();
            }
            else
            {
                ShowSyncFailedFlashMessage();
            }
        }

        private void ShowSyncFailedFlashMessage()
        {
            // A new message is created only when none is visible, so repeated failures do not
            // stack warnings.
            if (ntpSyncFailedFlashMessage == null || ntpSyncFailedFlashMessage.Hidden)
            {
                ntpSyncFailedFlashMessage = FlashMessageFactory.CreateActionMessage(
                    message: I18n.Other.Get("netMultiplayerConnectionFail"), 
                    action: I18n.Other.Get("netMultiplayerRetry"), 
                    callback: SynchronizeTimeOrLoad, 
                    position: FlashMessageLocation.Bottom);
                ntpSyncFailedFlashMessage.Type = FlashMessageType.Warning;
                ntpSyncFailedFlashMessage.Show();
            }
        }
        
        private void HideNtpSyncFailedMessage()
        {
            if (ntpSyncFailedFlashMessage != null)
            {
                ntpSyncFailedFlashMessage.Hide();
                ntpSyncFailedFlashMessage = null;
            }
        }

        /// <summary>
        /// Shows whatever is cached for the current filter right away, then, only when the entry
        /// has expired, awaits fresh data and applies it.
        /// </summary>
        private async void ReloadRaces()
        {
            // Expiry is read before Get so the decision matches the state before this call touched
            // the cache.
            var cacheExpired = raceCache.IsExpired(currentFilter);
            UpdateRaces(raceCache.Get(currentFilter));
            if (!cacheExpired)
            {
                View.SetWaiting(false);
                return;
            }
            
            View.SetWaiting(true);
            // The filter is captured so that a result arriving after the user switched filters is
            // dropped instead of overwriting the new filter's list.
            var filter = currentFilter;
            var races = await raceCache.GetFreshAsync(filter, CancellationToken.None);
            if (View.IsDestroyed() || !isActiveAndEnabled)
            {
                return;
            }

            // Waiting is left on when time sync is still pending, since that flow clears it in its
            // own handler.
            if (raceManager.ServerTimeSynchronized)
            {
                View.SetWaiting(false);
            }

            if (filter == currentFilter)
            {
                UpdateRaces(races);
            }
        }

        /// <summary>
        /// Maps the filter and active sport profile to an API filter; a null result or any
        /// exception becomes an empty list, so callers never see a failure here, only an empty race
        /// list.
        /// </summary>
        private async Task<List<EventData>> LoadRaceFromApi(OnlineRacesListFilter filterType, CancellationToken token)
        {
            try
            {
                ApiEventFilter filter = ApiOnlineRaceStatusHelper.CreateFilterFor(filterType, activeSportProfile);
                return await raceManager.GetRacesFromApi(filter, token) ?? new List<EventData>();
            }
            catch (Exception e)
            {
                log.Error("Error when getting race list", e);
                return new List<EventData>();
            }
        }

        /// <summary>
        /// Stores the list for the current filter, re-resolves the selection, rebinds all three
        /// lists through SetSearch and then restores scroll and focus one frame later.
        /// </summary>
        private void UpdateRaces(List<EventData> races)
        {
            // A null list is stored as empty so later LINQ over raceData does not have to handle
            // null.
            races = races ?? new List<EventData>();
            raceData[currentFilter] = races;
            UpdateSelectedRace();
            
            var dashboardScreenDesktop = DashboardController.View as DashboardScreenDesktop;
            // The focused item's id is read before SetSearch replaces the list data, because
            // rebinding changes which views show which races.
            var focusedRaceId = GetLastFocusedOnlineRaceItemId(dashboardScreenDesktop);

            SetSearch(currentSearch);
            StartCoroutine(ScrollAndUpdateNavigationInNextFrame(dashboardScreenDesktop, focusedRaceId));
        }
        
        /// <summary>
        /// Returns the id of the race item holding desktop navigation focus, or -1 when the screen
        /// is not the desktop one or focus is not on a race item.
        /// </summary>
        private static int GetLastFocusedOnlineRaceItemId(DashboardScreenDesktop dashboardScreenDesktop)
        {
            var focusedRaceId = -1;
            if (dashboardScreenDesktop != null)
            {
                var raceItemView = dashboardScreenDesktop.Navigation.Selected.Rect.GetComponentInParent<OnlineRaceListItemView>();
                focusedRaceId = raceItemView != null ? raceItemView.Id : -1;
            }

            return focusedRaceId;
        }

        /// <summary>
        /// Scrolls the current page to the previously focused race, waits one frame so the list can
        /// lay out its visible items, then rebuilds navigation and puts focus back on that item.
        /// </summary>
        private IEnumerator ScrollAndUpdateNavigationInNextFrame(DashboardScreenDesktop dashboardScreenDesktop, int focusedRaceId)
        {
            var onlineRacesList = (OnlineRacesListView) View.ListsPageView.GetCurrentPage();
            // Looks the id up in the list's current data; -1 means the race is no longer shown,
            // for example after filtering, and no scroll or reselection happens.
            var indexOf = onlineRacesList.Controller.Data.Select(data => data.Id).IndexOf(focusedRaceId);
            if (indexOf > -1)
            {
                var listViewPath = new ListViewPath(0, indexOf);
                onlineRacesList.ScrollToPath(listViewPath, 0.5f, false);
            }

            yield return null;

            if (dashboardScreenDesktop != null)
            {
                UpdateNavigationTopology();

                if (indexOf > -1 && EventSystem.current != null)
                {
                    var listViewPath = new ListViewPath(0, indexOf);
                    // The item may not be visible yet even after the frame, in which case the
                    // null-conditional selects nothing.
                    EventSystem.current.SetSelectedGameObject(onlineRacesList.GetVisibleItem(listViewPath)?.SelectableComponent.gameObject);
                }
            }
        }

        public void CreateOnlineRace()
        {
            Application.OpenURL(SydenorUris.GetUrlForCreateOnlineRace(loggedUser.Username));
        }
    
        public void ActionButtonClicked()
        {
            ActionButtonClickedInternal(null);
        }

        /// <summary>
        /// Shared by the action button (password null) and the password dialog, which calls it
        /// again with the entered password.
        /// </summary>
        private async void ActionButtonClickedInternal(string password)
        {
            if (SelectedRace == null)
            {
                return;
            }
            
            // The button is disabled for the whole flow and re-enabled in finally, even on the
            // early return when the race should not be entered.
            View.ActionButton.Interactable = false;
            try
            {
                if (!await CheckAndPerformRegisterAction(password))
                {
                    return;
                }
                // Reached only when the register action returned true, meaning the race is
                // entering or about to start and the user is registered.
                await DashboardController.CheckAndShowTrainingScreen(SelectedRace);
            }
            finally
            {
                if (!View.IsDestroyed())
                {
                    View.ActionButton.Interactable = true;
                    View.ReloadData();
                }
            }
        }
        
        /// <summary>
        /// Returns true when the user should proceed into the race, false when the press only
        /// toggled registration or failed. Example: a race starting 60 s after server time gives 60
        /// &lt; 90, so the user is registered if needed and true is returned; one starting in 10
        /// minutes toggles registration and returns false.
        /// </summary>
        private async Task<bool> CheckAndPerformRegisterAction(string password)
        {
            // The 60-second timeout bounds the whole flow; CancelStart can cancel it earlier from
            // the progress dialog.
            startCancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(60));
            startCancellationToken = startCancellationTokenSource.Token;

            try
            {
                await SyncTimeIfNeeded(startCancellationToken);
                
                // A start already in the past also gives a negative value below 90, so those races
                // take the enter path too, where RegisterToRace applies the late-start limit.
                if (SelectedRace.Status == OnlineRaceStatus.Entering
                    || SelectedRace.StartTimeUtc.Subtract(raceManager.ServerTimeUtc).TotalSeconds < 90
                   )
                {
                    if (!SelectedRace.IsUserRegistered(LoggedUserId))
                    {
                        await RegisterToRace(startCancellationToken, password);
                    }

                    return true;
                }

                if (SelectedRace.IsUserRegistered(LoggedUserId))
                {
                    await UnregisterFromRace(startCancellationToken);
                }
                else
                {
                    await RegisterToRace(startCancellationToken, password);
                }
                return false;
            }
            catch (PasswordRequiredException)
            {
                DashboardController.ShowRacePasswordDialog().SubmitPasswordAction = ActionButtonClickedInternal;
                return false;
            }
            catch (EnterTrainingOrWatchException exception)
            {
                var flashMessage = FlashMessageFactory.CreateError(exception.LocalizedDescription, position: FlashMessageLocation.Bottom, hideTimeSeconds: 6f);
                flashMessage.Show();
                return false;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (ApiErrorException exception)
            {
                var flashMessage = FlashMessageFactory.CreateError(exception.Message, position: FlashMessageLocation.Bottom, hideTimeSeconds: 6f);
                flashMessage.Show();
                return false;
            }
            catch (Exception exception)
            {
                log.Error(exception, "Online race action button error: " + exception.Message);
                return false;
            }
            finally
            {
                // Runs on every exit path: it disposes the token source, closes any progress
                // dialog and re-resolves the selection, since the race's racer list may have
                // changed.
                ReleaseStartCancellationTokenSource();

                DashboardController.HideProgress();
                if (!View.IsDestroyed())
                {
                    UpdateSelectedRace();
                }
            }
        }

        private void ReleaseStartCancellationTokenSource()
        {
            log.Info("Releasing token");
            startCancellationTokenSource?.Dispose();
            startCancellationTokenSource = null;
            startCancellationToken = CancellationToken.None;
        }

        /// <summary>
        /// Rejects late joins and missing passwords, then registers through the API or, when in-app
        /// registration is not possible, sends the user to the external registration page.
        /// </summary>
        private async Task RegisterToRace(CancellationToken cancellationToken, string password = null)
        {
            // Example: with AllowedLateStartSeconds 120 and a race that started 200 s ago, 200 >
            // 120, so registration fails with the late-start message; a race that has not started
            // gives a negative value and passes.
            if ((raceManager.ServerTimeUtc - SelectedRace.StartTimeUtc).TotalSeconds > SelectedRace.AllowedLateStartSeconds)
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed, $"Late start not allowed {SelectedRace.AllowedLateStartSeconds} after race start", I18n.Dashboard.Get("onlineRaceLateStartNotAllowedErrorMessage"));
            }
            if (SelectedRace.PasswordRequired && password == null)
            {
                throw new PasswordRequiredException();
            }

            if (SelectedRace.IsInAppRegistrationPossible())
            {
                DashboardController.ShowProgress(CancelStart);
                DashboardController.SetProgressLabel(I18n.Dashboard.Get("onlineRaceRegisteringProgressLabel"));
                await raceManager.Register(SelectedRace, password, cancellationToken);
                // Checked after the await, so a cancel during the call still aborts before local
                // state is changed.
                cancellationToken.ThrowIfCancellationRequested();
                // Adds the user locally only if missing, so the racer list does not get duplicate
                // ids whether or not Register already updated it.
                if (!SelectedRace.RacerIds.Contains(loggedUser.Id))
                {
                    SelectedRace.RacerIds.Add(loggedUser.Id);
                }

                var myRaces = raceData[OnlineRacesListFilter.My];
                // Matched by id, not reference, because the same race can be a different instance
                // in another filter's list.
                if (!myRaces.Exists(race => race.Id == SelectedRace.Id))
                {
                    myRaces.Add(SelectedRace);
                }
                if (!View.IsDestroyed() && SelectedRace != null)
                {
                    View.MyRacesList.Controller.AddItem(SelectedRace);
                }
            }
            else
            {
                // External registration opens a browser page, which is unavailable on tvOS or when
                // the editor emulates tvOS, so an error message is shown there instead.
                if (!PeldaRia.BuildConfig.IsTvOs && (!Application.isEditor || AppConfig.EditorPlatformType != PlatformType.TvOS))
                {
                    Application.OpenURL(SelectedRace.ExternalRegistrationUrl);
                }
                else
                {
                    throw new EnterTrainingOrWatchException(FailReason.TvOsNoWeb,
                        $"Race {SelectedRace.Name} needs external registration, web not supported on tvOS",
                        I18n.Dashboard.Get("tvOsOnlineRaceExternalRegistrationMessage", SelectedRace.Name));
                }
            }
        }

        /// <summary>
        /// Races with external registration cannot be left from here, so this returns without doing
        /// anything for them.
        /// </summary>
        private async Task UnregisterFromRace(CancellationToken cancellationToken)
        {
            if (!SelectedRace.IsInAppRegistrationPossible())
            {
                return;
            }

            DashboardController.ShowProgress(CancelStart);
            DashboardController.SetProgressLabel(I18n.Dashboard.Get("onlineRaceCancelingRegistrationProgressLabel"));
            await raceManager.Unregister(SelectedRace, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            SelectedRace.RacerIds.Remove(loggedUser.Id);

            // Removes every entry with this id from the My list, matching by id as RegisterToRace
            // does.
            raceData[OnlineRacesListFilter.My].RemoveAll(race => race.Id == SelectedRace.Id);
            if (!View.IsDestroyed() && SelectedRace != null)
            {
                View.MyRacesList.Controller.RemoveItem(SelectedRace);
            }
        }

        /// <summary>
        /// No-op when already synchronized; otherwise it shows progress, awaits a sync and fails
        /// the action with the connection-failed message if server time is still unknown.
        /// </summary>
        private async Task SyncTimeIfNeeded(CancellationToken cancellationToken)
        {
            if (raceManager.ServerTimeSynchronized)
            {
                return;
            }

            HideNtpSyncFailedMessage();
            DashboardController.ShowProgress(CancelStart);
            DashboardController.SetProgressLabel(I18n.Dashboard.Get("onlineRaceSynchronizingTimeProgressLabel"));
            await raceManager.SynchronizeServerTimeAsync();
            // The token is only checked after the sync returns, so a cancel or timeout is noticed
            // once the sync completes.
            cancellationToken.ThrowIfCancellationRequested();
            if (!raceManager.ServerTimeSynchronized)
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed, "Server time not synchronized.", I18n.Other.Get("netMultiplayerConnectionFail"));
            }
        }

        private void CancelStart()
        {
            startCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Refreshes visible rows and re-looks up the selected race by id, so SelectedRace points
        /// at the instance now in raceData; if the race no longer exists in any list, SelectedRace
        /// becomes null and the detail panel is left as is.
        /// </summary>
        private void UpdateSelectedRace()
        {
            View.CurrentRacesList.UpdateVisibleItems();
            View.MyRacesList.UpdateVisibleItems();
            View.UpcomingRacesList.UpdateVisibleItems();

            if (SelectedRace != null)
            {
                SelectedRace = GetOnlineRace(SelectedRace.Id);
            }
            
            if (SelectedRace != null)
            {
                SelectedOnlineRaceChanged(SelectedRace);
            }
        }

        private EventData GetOnlineRace(int raceId)
        {
            // Searches all three lists and takes the first match, since one race can appear under
            // several filters.
            return raceData.SelectMany(kv => kv.Value).FirstOrDefault(r => r.Id == raceId);
        }

        /// <summary>
        /// Sorts by three keys: exclusive races starting within seven days first, then races the
        /// user is registered for within seven days, then by start time or distance in the chosen
        /// direction. The first two keys are descending in both branches, so only the last key
        /// follows the order setting.
        /// </summary>
        private List<EventData> OrderList(List<EventData> list)
        {
            // The seven-day window is measured from the device clock, not from server time.
            var nowPlusSevenDays = DateTime.UtcNow.AddDays(7);
            
            if(this.order == OnlineRaceOrder.Ascending)
            {
                return list.OrderByDescending(r => r.IsExclusive && r.StartTimeUtc <= nowPlusSevenDays ? 1 : 0)
                           .ThenByDescending(r => r.IsUserRegistered(LoggedUserId) && r.StartTimeUtc <= nowPlusSevenDays ? 1 : 0)
                           .ThenBy(r => this.orderType == OnlineRaceOrderType.Date ? r.StartTimeUtc.Ticks : r.Distance)
                           .ToList();
            }
            else
            {
                return list.OrderByDescending(r => r.IsExclusive && r.StartTimeUtc <= nowPlusSevenDays ? 1 : 0)
                           .ThenByDescending(r => r.IsUserRegistered(LoggedUserId) && r.StartTimeUtc <= nowPlusSevenDays ? 1 : 0)
                           .ThenByDescending(r => this.orderType == OnlineRaceOrderType.Date ? r.StartTimeUtc.Ticks : r.Distance)
                           .ToList();
            }
        }

        /// <summary>
        /// Stores the direction and re-applies the current search, which re-sorts and rebinds all
        /// three lists.
        /// </summary>
        public void SetOrder(OnlineRaceOrder order)
        { 
            this.order = order;
            SetSearch(currentSearch);
        }

        public void SetOrderType(OnlineRaceOrderType orderType)
        {
            this.orderType = orderType;
            SetSearch(currentSearch);
        }

        /// <summary>
        /// Last search keyword, re-applied whenever the order or the race data changes so that
        /// filtering persists.
        /// </summary>
        string currentSearch;

        /// <summary>
        /// Null or empty shows every race; otherwise each list keeps races whose name contains the
        /// keyword ignoring case, then is sorted by OrderList.
        /// </summary>
        public void SetSearch(string keyword)
        {
            currentSearch = keyword;

            if (string.IsNullOrEmpty(keyword))
            {
                View.CurrentRacesList.Controller.Data = this.OrderList(raceData[OnlineRacesListFilter.Current]);
                View.MyRacesList.Controller.Data = this.OrderList(raceData[OnlineRacesListFilter.My]);
                View.UpcomingRacesList.Controller.Data = this.OrderList(raceData[OnlineRacesListFilter.Upcoming]);
            }
            else
            {
                List<EventData> filtered;

                filtered = raceData[OnlineRacesListFilter.Current].Where(r => r.Name.ToLower().Contains(keyword.ToLower())).ToList();
                View.CurrentRacesList.Controller.Data = this.OrderList(filtered);

                filtered = raceData[OnlineRacesListFilter.My].Where(r => r.Name.ToLower().Contains(keyword.ToLower())).ToList();
                View.MyRacesList.Controller.Data = this.OrderList(filtered);

                filtered = raceData[OnlineRacesListFilter.Upcoming].Where(r => r.Name.ToLower().Contains(keyword.ToLower())).ToList();
                View.UpcomingRacesList.Controller.Data = this.OrderList(filtered);
            }
        }
    
        /// <summary>
        /// Moves one filter forward in the key order of raceData; the index is clamped to 0..2, so
        /// at the last filter it stays put instead of wrapping.
        /// </summary>
        public void NextRaceFilter()
        {
            var filterList = raceData.Keys.ToList();
            int nextFilterIndex = VTMath.Clamp(filterList.IndexOf(currentFilter) + 1, 0, 2);
            currentFilter = filterList[nextFilterIndex];
            ReloadRaces();
        }

        public void PreviousRaceFilter()
        {
            var filterList = raceData.Keys.ToList();
            // Example: from index 0, 0 - 1 = -1 is clamped to 0, so the first filter stays
            // selected and the list is just reloaded.
            int previousFilterIndex = VTMath.Clamp(filterList.IndexOf(currentFilter) - 1, 0, 2);
            currentFilter = filterList[previousFilterIndex];
            ReloadRaces();
        }

        /// <summary>
        /// Sets the selection and fills the detail panel from the race and from its route; a null
        /// race clears the selection but leaves the panel unchanged.
        /// </summary>
        public void SelectedOnlineRaceChanged(EventData race)
        {
            SelectedRace = race;
            if (SelectedRace == null)
            {
                return;
            }

            // Entering counts as running for the detail panel, matching the enter path in
            // CheckAndPerformRegisterAction.
            var isRunning = race.Status == OnlineRaceStatus.Running || race.Status == OnlineRaceStatus.Entering;
            View.RaceDetailView.Set(
                raceName: race.Name,
                ownerName: race.OwnerName,
                time: race.StartTimeUtc,
                registeredUserCount: race.RacerIds.Count,
                passwordRequired: race.PasswordRequired,
                smartTrainersOnly: race.SmartTrainersOnly,
                isRunning: isRunning);
            
            View.RouteDetailView.SetLaps(race.Laps);
            
            RouteInfoData routeInfo = this.routeManager.GetRouteInfo(race.RouteId);
            if (routeInfo != null)
            {
                RouteDetailController.SetInfoData(routeInfo, loggedUser.UnitSystem);
                DashboardController.SetRoute(routeInfo);
            }
            var detail = this.routeManager.GetRouteDetail(race.RouteId);
            // Route detail not loaded yet: a waiting indicator is shown until
            // Handle(RouteDetailRefreshedMessage) delivers it.
            if (detail == null)
            {
                View.RouteDetailView.SetWaitingIndicator(true);
            }
            else
            {
                RouteDetailController.SetDetailData(detail, loggedUser.UnitSystem);
            }

            // StartCoroutine needs an active GameObject, so navigation is not rebuilt while the
            // dashboard is hidden.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(UpdateNavigationTopologyInNextFrame());
            }
        }

        private IEnumerator UpdateNavigationTopologyInNextFrame()
        {
            // wait one frame
            yield return null;
            UpdateNavigationTopology();
        }

        /// <summary>
        /// Fills in route detail that arrived after the race was selected and rebuilds navigation
        /// for the changed panel.
        /// </summary>
        public void Handle(RouteDetailRefreshedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }
            
            RouteDetailController.SetDetailData(message.RouteDetail, loggedUser.UnitSystem);
            UpdateNavigationTopology();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Removes the sync handler and stops any running sync, so the callback cannot reach
            // this destroyed controller.
            raceManager.ServerTimeSynchronizationFinished -= RaceManager_ServerTimeSynchronizationFinished;
            raceManager.StopServerTimeSynchronization();
            if (ntpSyncFailedFlashMessage != null)
            {
                ntpSyncFailedFlashMessage.Hide();
                ntpSyncFailedFlashMessage = null;
            }
        }

        /// <summary>
        /// Only a change of sport profile matters, since races are fetched per profile; other
        /// settings changes are ignored.
        /// </summary>
        public void Handle(UserSettingsChangedMessage message)
        {
            if (message?.Data == null || message.Data.SelectedSportProfile == activeSportProfile)
            {
                return;
            }
            activeSportProfile = message.Data.SelectedSportProfile;
            
            // Marks every filter expired and empties the in-memory lists, so stale races from the
            // old profile are neither served by the cache nor shown before the fresh fetch
            // arrives.
            raceCache.SetExpiredAll();
            raceData.Apply(kv => kv.Value.Clear());
            
            ReloadRaces();
        }
    }
}
