/*
 * Runs the dashboard screen. Awake wires in the backend managers, the view and the map. Update
 * polls each frame to refresh online races and live riders, renew server time sync and recheck
 * location permission. Setting the sport profile writes it to user settings, the device set and
 * route selection, then redraws the views. Starting a training or spectator session runs awaited
 * checks and downloads under one cancellation token source, whose presence also blocks a second
 * start. The training or spectator screen is built and pushed only after every step succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia;
using PeldaRia.AR;
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Api;
using Sydenor.Backend.AR;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Event;
using Sydenor.Backend.Login;
using Sydenor.Backend.Monitoring.Messages;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.User.Subscription.Store;
using Sydenor.UI.Common.AltitudeChart;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.ChangeRoute;
using Sydenor.UI.Device;
using Sydenor.UI.Dashboard.BikeSelection;
using Sydenor.UI.Dashboard.Event;
using Sydenor.UI.Dashboard.Event.StartList;
using Sydenor.UI.Dashboard.VirtualPartners;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.UI.Map;
using Sydenor.UI.Menu;
using Sydenor.UI.Spectator;
using Sydenor.UI.Training;
using Sydenor.UI.UserProfile;
using Sydenor.UI.Workout.SelectWorkout;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Dashboard
{
    public class DashboardScreenController : BaseScreenController, IHandle<UserRefreshedMessage>,
        IHandle<RouteDetailRefreshedMessage>, IHandle<MonitoringSelectOnlineRaceMessage>
    {
        /// <summary>
        /// Seconds. Update calls RefreshOnlineRaces once
        /// Clock.SecondsSince(LastRefreshOnlineRacesAttempt) is strictly greater than this. For
        /// example, 900.5 seconds after the last attempt triggers a refresh, but exactly 900 does
        /// not.
        /// </summary>
        private const float OnlineRacesAutoRefreshInterval = 900f; //15 minutes
        /// <summary>
        /// Seconds. The same strict comparison against LastRefreshLiveRidersAttempt, applied only
        /// while RouteDashboardController exists.
        /// </summary>
        private const float LiveRidersAutoRefreshInterval = 300f; //5 minutes
        /// <summary>
        /// Seconds between location permission checks in Update, so CheckLocationPermission runs at
        /// most about once per second while the platform asks for checks.
        /// </summary>
        private const float LocationPermissionCheckInterval = 1f; //second

        /// <summary>
        /// Written only by CheckLocationPermission and compared in Update against
        /// LocationPermissionCheckInterval.
        /// </summary>
        private TimeSpan lastPermissionCheck = TimeSpan.Zero;
        /// <summary>
        /// When the event manager reports server time sync expiring in less than this, Update
        /// restarts synchronization. It keeps doing so on later frames until the reported expiry
        /// moves past ten minutes.
        /// </summary>
        private static readonly TimeSpan SyncTimeRefreshTrigger = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Set by RefreshOnlineRaces only when the races controller exists, just before it asks
        /// that controller to sync or load.
        /// </summary>
        public TimeSpan LastRefreshOnlineRacesAttempt { get; set; }
        /// <summary>
        /// Set by RefreshLiveRiders on every call, even when RouteDashboardController is null, so
        /// the auto-refresh timer still advances.
        /// </summary>
        public TimeSpan LastRefreshLiveRidersAttempt { get; set; }

        private ILoginManager loginManager;
        private IUserManager userManager;
        private RouteManager routeManager;
        private ARManager arManager;
        private IActivityManager activityManager;
        private IapSubscriptionManager iapSubscriptionManager;
        private DeviceSetManager deviceSetManager;
        private EventManager eventManager;
        private PlatformMethods platformMethods;
        /// <summary>
        /// Holds the permission warning while it is shown. Non-null means one is visible, which
        /// stops repeated checks from stacking more messages and lets a later grant hide it.
        /// </summary>
        private UIFlashMessage permissionFlashMessage;
        /// <summary>
        /// Makes Update call AskLocationPermission only once, on the first frame after the
        /// dashboard layout is complete.
        /// </summary>
        private bool locationPermissionRequested;
        /// <summary>
        /// Route used by the start flows and by ShowVirtualPartners. SetRoute sets it, and
        /// CheckEventWithExit overwrites it with the event's route.
        /// </summary>
        private int routeId;
        /// <summary>
        /// Cached route detail. The start flows feed it to the map, AR loading, multiplayer lookup
        /// and screen settings, and CheckRouteWithExit falls back to it when a fresh download is
        /// invalid.
        /// </summary>
        private RouteDetailData lastRouteDetail;
        private CancellationToken startCancellationToken;
        /// <summary>
        /// Non-null from the moment a start flow creates it until that flow's finally block
        /// releases it. Both start methods treat non-null as a start already running and return at
        /// once.
        /// </summary>
        private CancellationTokenSource startCancellationTokenSource;

        public override SportProfile SelectedSportProfile
        {
            get => selectedSportProfile;
            set
            {
                // Assigning the current value does nothing, so no setting is saved, no route
                // message is published and no view is redrawn.
                if (selectedSportProfile == value) return;

                // Only Cycling and Running are accepted. Any other value throws before the field
                // or any manager changes.
                switch (value)
                {
                    case SportProfile.Cycling:
                    case SportProfile.Running:
                        selectedSportProfile = value;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(SelectedSportProfile), value, null);
                }

                // The order matters: the profile is saved in user settings first, then set on the
                // device set, then on the route manager, which publishes a route selection. The
                // views are redrawn last so they read the new state.
                UpdateUserManager(selectedSportProfile);
                UpdateDeviceSetManager(selectedSportProfile);
                UpdateRouteManager(selectedSportProfile);

                UpdateViews();

                // Race data is fetched per profile (GetOnlineRaceDetailFromApi takes
                // SelectedSportProfile), so the races view resyncs or reloads for the new one.
                if (OnlineRacesDashboardViewController != null)
                    OnlineRacesDashboardViewController.SynchronizeTimeOrLoad();

                // After the partners view is refreshed for the new profile, the dashboard
                // reconnects its partners tile to the route view and updates navigation.
                if (RouteDashboardController != null)
                {
                    RouteDashboardController.RefreshVirtualPartnersView();
                    View.ConnectVirtualPartnersTile(RouteDashboardController.View);
                    View.UpdateNavigation();
                }

                // Switching to Cycling may push the bike selection screen if no bike type is set
                // yet.
                CheckBikeTypeSelection();
            }
        }

        public RouteMapController Map { get; private set; }
        public DashboardScreenBase View { get; private set; }

        public IAltitudeChartController AltitudeChartController { get; set; }

        public RouteDashboardViewController RouteDashboardController { get; set; }
        public EventsDashboardViewController OnlineRacesDashboardViewController { get; set; }

        /// <summary>
        /// Resolves the managers from the IoC container, takes the view from the same GameObject
        /// and finds the map in the scene. Start, Update and the message handlers all depend on
        /// these being set here. It also marks crash metadata as not in training and refreshes the
        /// device set's crash report data.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("dashboard");

            loginManager = IoC.Get<ILoginManager>();
            userManager = IoC.Get<IUserManager>();
            routeManager = IoC.Get<RouteManager>();
            arManager = IoC.Get<ARManager>();
            activityManager = IoC.Get<IActivityManager>();
            iapSubscriptionManager = IoC.Get<IapSubscriptionManager>();
            deviceSetManager = IoC.Get<DeviceSetManager>();
            View = GetComponent<DashboardScreenBase>();
            Map = FindObjectOfType<RouteMapController>();
            eventManager = IoC.Get<EventManager>();
            platformMethods = IoC.Get<PlatformMethods>();

            loggingManager.SetUserMetadata("training", "NO");

            deviceSetManager.UpdateCrashReports();
        }

        /// <summary>
        /// Runs after Awake. It calls InitAfterLogin, starts jersey loading and registers
        /// OnMapLoaded as the map's loaded callback. It then shows the route dashboard, fills in
        /// user and subscription data, syncs the profile toggle and may push bike selection. The
        /// toggle switch throws for any profile other than Cycling or Running.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            loginManager.InitAfterLogin();
            arManager.LoadJerseys();

            Map.MapLoadedAction = OnMapLoaded;
            View.ShowRouteDashboard();

            View.SetUserData(userManager.GetUser());
            View.SetSubscription(userManager.GetUser().Subscription);

            // Some layouts have no sport profile toggle bar. When one exists, its selected index
            // is set to mirror the current profile.
            if (View.SportProfileToggleBar != null)
            {
                switch (SelectedSportProfile)
                {
                    case SportProfile.Cycling:
                        View.SportProfileToggleBar.SelectedIndex = (int) CyclingSportProfileToggleButtons.Cycling;
                        break;
                    case SportProfile.Running:
                        View.SportProfileToggleBar.SelectedIndex = (int) CyclingSportProfileToggleButtons.Running;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            CheckBikeTypeSelection();
        }

        /// <summary>
        /// Pushes the bike selection screen only for Cycling, and only when there is no bike device
        /// set or its bike type is Unspecified. Running never triggers it. Called from Start and
        /// from the profile setter.
        /// </summary>
        private void CheckBikeTypeSelection()
        {
            if (SelectedSportProfile != SportProfile.Cycling)
                return;

            if ((deviceSetManager.BikeDeviceSet == null || deviceSetManager.BikeDeviceSet.BikeType == BikeType.Unspecified))
            {
                var bikeSelection = UIScreen.CreateScreen<BikeSelectionScreenBase, BikeSelectionScreenDesktop,
                    BikeSelectionScreenMobile, BikeSelectionScreenAppleTv>();
                ScreensController.Push(bikeSelection);
            }
        }

        /// <summary>
        /// When pushed is true, only the base call runs. Otherwise it refreshes online races,
        /// clears the desktop navigation selection and rereads user and subscription data, which
        /// may have changed on screens above.
        /// </summary>
        public override void OnAppear(bool pushed)
        {
            base.OnAppear(pushed);

            if (pushed) return;

            RefreshOnlineRaces();

            if (View is DashboardScreenDesktop desktopView)
            {
                desktopView.Navigation.Deselect();
                desktopView.UpdateNavigation();
            }

            View.SetUserData(userManager.GetUser());
            View.SetSubscription(userManager.GetUser().Subscription);
        }

        /// <summary>
        /// Gaining focus refreshes races and live riders at once. That also resets both
        /// auto-refresh timers, so Update waits a full interval before refreshing again.
        /// </summary>
        public override void OnFocus(bool focused)
        {
            base.OnFocus(focused);

            if (focused)
            {
                RefreshOnlineRaces();
                RefreshLiveRiders();
            }
        }

        /// <summary>
        /// Runs each frame in this order: a one-time permission request, a race auto-refresh, a
        /// server time sync renewal, a live riders auto-refresh, then a throttled permission
        /// recheck. Each step has its own guard.
        /// </summary>
        protected void Update()
        {
            if (!locationPermissionRequested && View.DashboardLayoutComplete)
            {
                platformMethods.AskLocationPermission();
                locationPermissionRequested = true;
            }

            // The races timer is only read while the races controller exists, so nothing polls
            // before it is assigned.
            if (OnlineRacesDashboardViewController != null
                && (Clock.SecondsSince(LastRefreshOnlineRacesAttempt) > OnlineRacesAutoRefreshInterval))
                RefreshOnlineRaces();

            if (OnlineRacesDashboardViewController != null
                && eventManager.ServerTimeSynchronizationExpiresIn < SyncTimeRefreshTrigger)
                eventManager.StartServerTimeSynchronization();

            if (RouteDashboardController != null
                && (Clock.SecondsSince(LastRefreshLiveRidersAttempt) > LiveRidersAutoRefreshInterval))
                RefreshLiveRiders();

            // All three conditions must hold: the view is active, the platform wants permission
            // checks, and more than LocationPermissionCheckInterval has passed since
            // lastPermissionCheck.
            if (View.ActiveInHierarchy
                && platformMethods.ShouldCheckLocationPermission()
                && Clock.SecondsSince(lastPermissionCheck) > LocationPermissionCheckInterval)
                CheckLocationPermission();
        }

        public void ShowMenu()
        {
            var menu = UIRect.Create<MenuScreen>();
            ScreensController.Push(menu);
        }

        /// <summary>
        /// Map callback registered in Start. On the route tab it fades the background image's alpha
        /// to 0 over 0.5 seconds, revealing the map. Other tabs keep the background as it is.
        /// </summary>
        protected void OnMapLoaded()
        {
            if (View.TrainingTypeToggleBar.SelectedIndex == (int) DashboardTrainingType.Route)
            {
                var transparentColor = View.BackgroundImage.Color;
                transparentColor.a = 0f;
                View.BackgroundImage.SetColorAnimated(transparentColor, 0.5f);
            }
        }

        /// <summary>
        /// Read from user settings on each call rather than cached, so a changed setting applies at
        /// once.
        /// </summary>
        public float GetUIScale()
        {
            return userManager.GetSettings().UIScale;
        }

        public void ShowChangeRoute()
        {
            var changeRoute = UIScreen.CreateScreen<ChangeRouteScreenBase,
                ChangeRouteScreenDesktop, ChangeRouteScreenMobile, ChangeRouteScreenDesktop>();
            ScreensController.Push(changeRoute);
        }
        
        public void ShowWorkouts()
        {
            var selectWorkoutsScreen = UIScreen.CreateScreen<SelectWorkoutScreen,
                SelectWorkoutScreen, SelectWorkoutScreen, SelectWorkoutScreen>();
            ScreensController.Push(selectWorkoutsScreen);
        }

        public void ShowDevicesScreen()
        {
            ShowDevicesScreen(false);
        }

        private void UpdateUserManager(SportProfile profile)
        {
            userManager.Save(s => { s.SelectedSportProfile = profile; });
        }

        private void UpdateDeviceSetManager(SportProfile profile)
        {
            deviceSetManager.ActiveSportProfile = profile;
            deviceSetManager.UpdateCrashReports();
        }

        private void UpdateRouteManager(SportProfile profile)
        {
            routeManager.ActiveSportProfile = profile;
            ChangeSelectedRoute(profile);
        }

        /// <summary>
        /// Takes the stored route id for the profile and replaces 0 or negative ids with the
        /// profile's default. For example, a stored 0 for Running becomes
        /// DefaultRoute.GetDefaultRouteId(Running). The RouteSelectedMessage is published even when
        /// the id is unchanged, which forces listeners to reload the route.
        /// </summary>
        private void ChangeSelectedRoute(SportProfile profile)
        {
            var newRouteId = userManager.GetSettings().GetSelectedRouteId(profile);

            newRouteId = newRouteId > 0 ? newRouteId : DefaultRoute.GetDefaultRouteId(profile);

            // Force route refresh
            messenger.PublishOnUIThread(new RouteSelectedMessage(newRouteId, null, RouteSelectionContext.DashboardRoute));
        }

        /// <summary>
        /// Called after all managers have the new profile, so the subscription, current values
        /// view, dashboard and training type toggle are rebuilt from the updated state.
        /// </summary>
        private void UpdateViews()
        {
            View.SetSubscription(userManager.GetUser().Subscription);
            View.CreateCurrentValuesView();
            View.UpdateDashboardView();
            View.UpdateTrainingTypeToggle();
        }

        /// <summary>
        /// Chooses the device screen. When the build flag is set, it always pushes the dedicated
        /// device screen and ignores the other arguments. Running gets the running paired devices
        /// screen. Cycling gets the paired devices screen when any source device is paired, and
        /// otherwise the autoscan screen.
        /// </summary>
        private void ShowDevicesScreen(bool startTrainingAfter, EventData onlineRace = null)
        {
            if (BuildConfig.IsLorvavoApp)
            {
                ScreensController.Push(UIRect.Create<LorvaVoDeviceScreen>());
                return;
            }
            
            if (SelectedSportProfile == SportProfile.Running)
            {
                ScreensController.Push(PairedDevicesScreenFactory.CreateScreen(SportProfile.Running));
            }
            else
            {
                var anyDevicePaired = deviceSetManager.DeviceSet.SourceDevices.Any();
                if (anyDevicePaired)
                    ScreensController.Push(PairedDevicesScreenFactory.CreateScreen(SportProfile.Cycling));
                else
                {
                    var autoscanScreen = UIRect.Create<AutoscanScreen>();
                    // Only the autoscan path carries startTrainingAfter. Its callback reruns the
                    // whole CheckAndShowTrainingScreen flow with the same event, so readiness and
                    // every check run again after scanning.
                    if (startTrainingAfter)
                        autoscanScreen.GetController<AutoscanScreenController>().StartTrainingAction =
                            async () => await CheckAndShowTrainingScreen(onlineRace);

                    ScreensController.Push(autoscanScreen);
                }
            }
        }

        private void ShowTgDeviceScreen()
        {
            var tgDeviceScreen = UIRect.Create<LorvaVoDeviceScreen>();
            ScreensController.Push(tgDeviceScreen);
        }

        /// <summary>
        /// Records the time before checking, so the Update throttle counts from this call. When
        /// permission is granted, any shown warning is hidden and forgotten. When it is denied, one
        /// error flash with an OK button that asks for permission again is created and kept.
        /// </summary>
        private void CheckLocationPermission()
        {
            lastPermissionCheck = Clock.Now;
            var granted = platformMethods.CheckLocationPermission();

            if (granted)
            {
                if (permissionFlashMessage != null)
                {
                    permissionFlashMessage.Hide();
                    permissionFlashMessage = null;
                }
            }
            else
            {
                if (permissionFlashMessage == null)
                {
                    log.Warn("User haven't granted permissions yet");

                    permissionFlashMessage = FlashMessageFactory.CreateActionMessage(
                        I18n.General.Get("locationPermissionNotGrantedFlashMessageText"),
                        I18n.General.Get("okButton"),
                        platformMethods.AskLocationPermission,
                        FlashMessageLocation.Bottom,
#pragma warning disable 618
                        0);
#pragma warning restore 618
                    permissionFlashMessage.Type = FlashMessageType.Error;
                    permissionFlashMessage.Show();
                }
            }
        }

        /// <summary>
        /// Every route detail validation in this controller goes through here, both fresh downloads
        /// and cached ones.
        /// </summary>
        private static bool CheckRouteDetailValidity(RouteDetailData data)
        {
            return RouteDetailData.CheckRouteConsistency(data);
        }

        /// <summary>
        /// Unlike RefreshLiveRiders, the timestamp is only updated when the races controller
        /// exists.
        /// </summary>
        private void RefreshOnlineRaces()
        {
            if (OnlineRacesDashboardViewController != null)
            {
                LastRefreshOnlineRacesAttempt = Clock.Now;
                OnlineRacesDashboardViewController.SynchronizeTimeOrLoad();
            }
        }

        private void RefreshLiveRiders()
        {
            LastRefreshLiveRidersAttempt = Clock.Now;

            if (RouteDashboardController != null)
            {
                log.Info("RefreshLiveRiders");
                RouteDashboardController.RefreshVirtualPartnersAndLiveRidersCount();
            }
        }

        /// <summary>
        /// Passed to ShowProgress as the waiting indicator's cancel action. Cancelling the source
        /// makes the running start flow's awaits or ThrowIfCancellationRequested calls throw
        /// OperationCanceledException, which each flow catches as a cancellation.
        /// </summary>
        public void CancelStart()
        {
            startCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Called from the finally block of both start flows. Nulling the source reopens the start
        /// guard, and resetting the token to None stops later steps from seeing a disposed source's
        /// token.
        /// </summary>
        private void ReleaseStartCancellationTokenSource()
        {
            log.Info("Releasing token");
            startCancellationTokenSource?.Dispose();
            startCancellationTokenSource = null;
            startCancellationToken = CancellationToken.None;
        }

        /// <summary>
        /// Prepares a spectator session. Errors are handled by type: an
        /// EnterTrainingOrWatchException shows its localized text for 6 seconds, a cancellation is
        /// only logged, and any other exception is only logged with no message shown. The token is
        /// released and progress hidden before the screen is built, so a failure while building
        /// does not leave the guard set.
        /// </summary>
        public async Task StartWatching(EventData eventData = null)
        {
            if (startCancellationTokenSource != null)
            {
                log.Warn("Tries to watch again");
                return;
            }
            
            ShowProgress(CancelStart);
            SetProgressLabel(I18n.Dashboard.Get("loadingProgressLabel"));

            startCancellationTokenSource = new CancellationTokenSource();
            startCancellationToken = startCancellationTokenSource.Token;

            MultiplayerServerInfo serverInfo = null;
            ARData arData = null;
            var initialized = false;

            try
            {
                // The event check runs with only the status check on, so a rider who is not
                // registered, has missed the late start window or lacks a smart trainer can still
                // watch. A null event stays null, and the flow then watches the route.
                eventData = await CheckEventWithExit(eventData, false, false, true, false, startCancellationToken);

                // routeId may already have been switched to the event's route by the event check.
                await CheckRouteWithExit(routeId, startCancellationToken);
                
                // When the route check returns, lastRouteDetail is a detail that has passed
                // validation, so the map and the later steps can use it.
                Map.SetData(lastRouteDetail);
                
                arData = await LoadArDataWithExit(startCancellationToken);

                // For spectating, a missing multiplayer server throws for route and event sessions
                // alike.
                serverInfo = await GetWatchingMultiplayerServerWithExit(eventData, startCancellationToken);

                initialized = true;
            }
            catch (EnterTrainingOrWatchException ex)
            {
                FlashMessageFactory.CreateError(ex.LocalizedDescription, FlashMessageLocation.Bottom, 6f).Show();
            }
            catch (OperationCanceledException)
            {
                log.Info("Start spectator canceled");
            }
            catch (Exception ex)
            {
                log.Error(ex, "Start spectator failed");
            }
            finally
            {
                ReleaseStartCancellationTokenSource();
                HideProgress();
            }

            // initialized becomes true only when every awaited step has completed, so any caught
            // failure or cancellation ends the method here.
            if (!initialized)
                return;

            try
            {
                // Multi-lap events are expanded into a multi-lap route before the spectator
                // settings are created.
                var settings = TrainingScreenSettings.CreateSpectator(
                    CheckAndCreateMultiLapRoute(lastRouteDetail, eventData), arData, serverInfo, eventData);

                ScreensController.Push(CreateAndInitSpectatorScreen(settings));
            }
            catch (Exception ex)
            {
                log.Error(ex, "Start spectator failed to create and init screen");
            }
        }

        /// <summary>
        /// Starts a training session. If the device set is not ready, it shows the device screen
        /// with a retry callback and returns without showing progress or creating a token.
        /// Unexpected failures both log and show a generic error for 6 seconds, unlike the
        /// spectator flow.
        /// </summary>
        public async Task CheckAndShowTrainingScreen(EventData eventData = null)
        {
            if (startCancellationTokenSource != null)
            {
                log.Warn("Tries to run training again");
                return;
            }
            
            if (!deviceSetManager.DeviceSet.ReadyForTraining)
            {
                ShowDevicesScreen(true, eventData);
                return;
            }

            ShowProgress(CancelStart);
            SetProgressLabel(I18n.Dashboard.Get("loadingProgressLabel"));

            startCancellationTokenSource = new CancellationTokenSource();
            startCancellationToken = startCancellationTokenSource.Token;

            ARData arData = null;
            List<RouteSplitResultData> splitResults = null;
            Dictionary<VirtualPartnerData, ActivityApiData> virtualPartners = null;
            MultiplayerServerInfo serverInfo = null;
            var initialized = false;

            try
            {
                // Runs synchronously before any download, so a limited subscription fails fast
                // inside the try block and shows its localized message.
                CheckSubscriptionWithExit(eventData, SelectedSportProfile);
                
                // Every event check is on: status, registration, late start and smart trainer.
                eventData = await CheckEventWithExit(eventData, true, true, true, true, startCancellationToken);

                await CheckRouteWithExit(routeId, startCancellationToken);

                Map.SetData(lastRouteDetail);

                // Returns null unless race mode is on, there is no event and the profile is not
                // Running.
                splitResults = await LoadSplitResults(eventData, SelectedSportProfile, startCancellationToken);

                // Virtual partners are loaded only for plain route sessions. Event sessions never
                // get them.
                if (eventData == null)
                    virtualPartners = await LoadVirtualPartnersAndActivities(startCancellationToken);

                arData = await LoadArDataWithExit(startCancellationToken);

                // For training without an event, a null route server is passed through without
                // throwing. Only event servers are mandatory here.
                serverInfo = await GetTrainingMultiplayerWithExit(eventData, startCancellationToken);

                initialized = true;
            }
            catch (EnterTrainingOrWatchException ex)
            {
                FlashMessageFactory.CreateError(ex.LocalizedDescription, FlashMessageLocation.Bottom, 6f).Show();
            }
            catch (OperationCanceledException)
            {
                log.Info("Start training canceled or time out");
            }
            catch (Exception ex)
            {
                log.Error(ex, "Training start failed");
                FlashMessageFactory.CreateError(I18n.Dashboard.Get("startTrainingFailedUnknownReasonErrorMessage"),
                    FlashMessageLocation.Bottom, 6f).Show();
            }
            finally
            {
                ReleaseStartCancellationTokenSource();
                HideProgress();
            }

            if (!initialized)
                return;

            try
            {
                // The GroupRideData case must stay first, because not null matches every event. A
                // group ride uses the route as is. Other events get multi-lap expansion. With no
                // event, race mode picks a time trial with split results, and otherwise plain
                // training is used.
                var settings = eventData switch
                {
                    GroupRideData groupRideData =>
                        TrainingScreenSettings.CreateGroupRide(lastRouteDetail, arData, serverInfo, groupRideData),

                    not null =>
                        TrainingScreenSettings.CreateRace(CheckAndCreateMultiLapRoute(lastRouteDetail, eventData), arData,
                            serverInfo, eventData),

                    _ => 
                        RaceMode
                            ? TrainingScreenSettings.CreateTimeTrial(lastRouteDetail, arData, serverInfo, splitResults, virtualPartners)
                            : TrainingScreenSettings.CreateTraining(lastRouteDetail, arData, serverInfo, virtualPartners)
                    
                };

                ScreensController.Push(CreateAndInitTrainingScreen(settings));
            }
            catch (Exception ex)
            {
                log.Error(ex, "Training start failed to create and init screen");
                FlashMessageFactory.CreateError(I18n.Dashboard.Get("startTrainingFailedUnknownReasonErrorMessage"),
                    FlashMessageLocation.Bottom, 6f).Show();
            }
        }

        /// <summary>
        /// Returns without throwing when subscription checking is off in config, when the event has
        /// free access, or for Running. Otherwise any limited access type other than None throws
        /// with a localized message explaining the limit.
        /// </summary>
        private void CheckSubscriptionWithExit(EventData onlineRace, SportProfile profile)
        {
            if (!AppConfig.CheckSubscription)
                return;
            
            if (onlineRace != null && onlineRace.FreeAccess)
                return;
            
            if (profile == SportProfile.Running)
                return;
            
            var limitedAccessType = UserSubscriptionHelper.GetLimitedAccessType(userManager.GetUser().Subscription);
            
            if (limitedAccessType != LimitedAccessType.None)
                throw new EnterTrainingOrWatchException(FailReason.SubscriptionCheckFailed, 
                    $"Subscription limited access [{limitedAccessType}] is not valid for given action",
                    UserSubscriptionHelper.GetLimitedAccessMessage(limitedAccessType));
        }

        /// <summary>
        /// Refreshes the event from the API and validates it against the requested checks, throwing
        /// EnterTrainingOrWatchException on the first failure. A null event returns null without
        /// any check. Otherwise server time must be synchronized first, because the late start rule
        /// relies on server time.
        /// </summary>
        private async Task<EventData> CheckEventWithExit(EventData eventData,
            bool checkRegisteredUser, 
            bool checkLateStart, 
            bool checkStatus, 
            bool checkTrainer,
            CancellationToken token)
        {
            if (eventData == null)
                return null;

            if (!eventManager.ServerTimeSynchronized)
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed,
                    "Server time not synchronized.",
                    I18n.Other.Get("netMultiplayerConnectionFail"));
            }

            var originalEvent = eventData;

            // Race and group ride events are re-fetched. Any other type keeps the object that was
            // passed in.
            switch (eventData.Type)
            {
                case EventType.Race:
                    eventData = await eventManager.GetOnlineRaceDetailFromApi(eventData.Id, SelectedSportProfile, token);
                    break;
                case EventType.GroupRide:
                    eventData = await eventManager.GetGroupRideDetailFromApi(eventData.Id, token);
                    break;
            }

            token.ThrowIfCancellationRequested();

            // A null result from the API aborts the start. The original event's name and id are
            // kept for the log text.
            if (eventData == null)
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed,
                    $"Failed to refresh event data before start. [{originalEvent.Name} - {originalEvent.Id} ]",
                    I18n.Dashboard.Get("onlineRaceDataDownloadFailedErrorMessage"));
            }

            if (checkStatus && eventData.Status == EventStatus.Finished)
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed,
                    $"Event {eventData.Id} already finished",
                    I18n.Dashboard.Get("onlineRaceAlreadyFinishedErrorMessage"));
            }

            // Racers may be null. In that case, or when the user is absent, eventRider is null.
            var eventRider = eventData.Racers?.FirstOrDefault(x => x.UserId == userManager.GetUser().Id);

            // Registration checks need both checkStatus and checkRegisteredUser. When both are
            // set, this throw guarantees eventRider is non-null for the finished-rider check
            // below.
            if (checkStatus && checkRegisteredUser && eventRider == null)
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed,
                    $"User [{userManager.GetUser().Id}] is not registered to race {eventData.Id}",
                    I18n.Dashboard.Get("onlineRaceUserNotRegisteredMessage"));
            }

            if (checkStatus && checkRegisteredUser && eventRider.Status == EventRiderStatus.Finished)
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed,
                    $"Rider {userManager.GetUser().Id} already finished online race {eventData.Id}",
                    I18n.Dashboard.Get("onlineRaceRiderAlreadyFinishedErrorMessage"));
            }

            // Seconds since the event started by server time, negative before the start. For
            // example, 180 seconds after the start with 120 allowed: 180 > 120, so it throws
            // unless the rider's status is Running, which lets a rider rejoin a race already in
            // progress. A null eventRider also throws.
            var secondsAfterStart = (eventManager.ServerTimeUtc - eventData.StartTimeUtc).TotalSeconds;

            if (checkLateStart && secondsAfterStart > eventData.AllowedLateStartSeconds)
            {
                if (eventRider?.Status != EventRiderStatus.Running)
                {
                    throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed,
                        $"Late start not allowed {eventData.AllowedLateStartSeconds} after race start",
                        I18n.Dashboard.Get("onlineRaceLateStartNotAllowedErrorMessage"));
                }
            }

            // Reads BikeDeviceSet directly, so this check expects a bike device set whenever the
            // event requires smart trainers.
            if (checkTrainer && eventData.SmartTrainersOnly && deviceSetManager.BikeDeviceSet.ResistanceController == null)
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed,
                    $"Smart trainer is required for given online race {eventData.Id}",
                    I18n.Dashboard.Get("onlineRaceRequiresSmartTrainerWarn"));
            }
            
            // Switches to the event's route and drops a cached detail that belongs to another
            // route. Without this, CheckRouteWithExit could fall back to a different route's data.
            routeId = eventData.RouteId;

            if (lastRouteDetail != null && lastRouteDetail.Id != routeId)
                lastRouteDetail = null;
            
            return eventData;
        }

        /// <summary>
        /// Uses a fresh detail when it is valid, otherwise keeps a cached detail that is still
        /// valid. If neither works, it throws "not downloaded" when nothing is cached and "wrong
        /// data" when the cached detail also failed validation.
        /// </summary>
        private async Task CheckRouteWithExit(int id, CancellationToken token)
        {
            SetProgressLabel(I18n.Dashboard.Get("downloadingRouteDataProgressLabel"));

            var freshDetail = await routeManager.GetFreshRouteDetailAsync(id, token);

            token.ThrowIfCancellationRequested();

            if (CheckRouteDetailValidity(freshDetail))
            {
                lastRouteDetail = freshDetail;
                return;
            }

            if (CheckRouteDetailValidity(lastRouteDetail))
                return;

            if (lastRouteDetail == null)
            {
                throw new EnterTrainingOrWatchException(FailReason.RouteCheckFailed,
                    $"Route {id} is not downloaded",
                    I18n.Dashboard.Get("routeDownloadFailedError"));
            }

            throw new EnterTrainingOrWatchException(FailReason.RouteCheckFailed,
                $"Route {id} does not pass validity check",
                I18n.Dashboard.Get("routeWrongDataError"));
        }

        /// <summary>
        /// Split results are only needed for a time trial on a route, so events, race mode off and
        /// Running all return null.
        /// </summary>
        private async Task<List<RouteSplitResultData>> LoadSplitResults(EventData onlineRace,
            SportProfile profile, CancellationToken token)
        {
            if (!RaceMode || onlineRace != null)
                return null;

            if (profile == SportProfile.Running)
                return null;

            var result = await RouteManager.GetSplitResults(routeId, token);

            token.ThrowIfCancellationRequested();

            return result?.ToList();
        }

        /// <summary>
        /// Downloads the activities of at most the first 50 chosen partners and pairs each with its
        /// partner. It returns null when no partners are chosen, and an empty dictionary when every
        /// download failed. Partial failure still returns the partners that matched and shows one
        /// warning.
        /// </summary>
        private async Task<Dictionary<VirtualPartnerData, ActivityApiData>> LoadVirtualPartnersAndActivities(
            CancellationToken token)
        {
            SetProgressLabel(I18n.Dashboard.Get("downloadingVirtualPartnersProgressLabel"));

            var virtualPartners = routeManager.LoadChosenVirtualPartners(routeId)?
                .Take(50).ToList();

            if (virtualPartners == null || virtualPartners.Count == 0)
                return null;

            var activities = await DownloadVirtualPartnersActivities(virtualPartners, token);

            token.ThrowIfCancellationRequested();

            var activityDownloadFailed = false;
            var result = new Dictionary<VirtualPartnerData, ActivityApiData>();

            foreach (var activity in activities)
            {
                if (activity is null)
                    activityDownloadFailed = true;
                else
                {
                    // Each activity is paired with the first partner whose ActivityId matches. If
                    // two activities share an Id, the second Add throws ArgumentException, which
                    // the caller's general catch handles.
                    var associatedPartner = virtualPartners.FirstOrDefault(p => p.ActivityId == activity.Id);

                    if (associatedPartner != null)
                        result.Add(associatedPartner, activity);
                }
            }

            if (activityDownloadFailed)
            {
                FlashMessageFactory.CreateWarning(
                    I18n.Dashboard.Get("downloadingVirtualPartnersFailedErrorMessage"),
                    FlashMessageLocation.Bottom, 6f).Show();
            }

            return result;
        }

        /// <summary>
        /// Returns null for routes that are not AR. For AR routes it downloads the file, throws
        /// when the path comes back null or empty, then loads the data while mapping each loading
        /// stage to a progress label.
        /// </summary>
        private async Task<ARData> LoadArDataWithExit(CancellationToken token)
        {
            if (!lastRouteDetail.RouteInfo.IsAr)
                return null;

            SetProgressLabel(I18n.Dashboard.Get("downloadingArDataProgressLabel"));

            var arFile = await arManager.GetARFileAsync(lastRouteDetail.RouteInfo, token);

            token.ThrowIfCancellationRequested();

            if (String.IsNullOrEmpty(arFile))
            {
                throw new EnterTrainingOrWatchException(FailReason.ArDataDownloadFailed,
                    $"Failed to download ar data for route {lastRouteDetail.Id}",
                    I18n.Dashboard.Get("downloadArDataFailedExceptionMessage"));
            }

            var arData = await arManager.LoadARData(arFile, token,
                progress =>
                {
                    // Progress values not listed here leave the current label unchanged.
                    switch (progress)
                    {
                        case LoadARDataProgress.LoadingARFile:
                            SetProgressLabel(I18n.Dashboard.Get("loadingArDataProgressLabel"));
                            break;
                        case LoadARDataProgress.LoadingPanoramas:
                            SetProgressLabel(I18n.Dashboard.Get("downloadingPanoramaProgressLabel"));
                            break;
                        case LoadARDataProgress.LoadingModels:
                            SetProgressLabel(I18n.Dashboard.Get("downloadingModelsProgressLabel"));
                            break;
                    }
                });

            token.ThrowIfCancellationRequested();

            return arData;
        }

        /// <summary>
        /// With an event, the event's server is required and a null result throws. Without one, the
        /// route server result is returned as is, even when null.
        /// </summary>
        private async Task<MultiplayerServerInfo> GetTrainingMultiplayerWithExit(
            EventData eventData, CancellationToken token)
        {
            if (eventData is not null)
                return await GetOnlineRaceMultiplayerServerWithExit(eventData, token);

            var result = await MultiplayerServerInfoDownloader.GetRoute(SelectedSportProfile, lastRouteDetail.Id, token);

            token.ThrowIfCancellationRequested();

            return result;
        }

        /// <summary>
        /// Same as the training lookup, except that a null route server also throws, because
        /// spectating needs a server.
        /// </summary>
        private async Task<MultiplayerServerInfo> GetWatchingMultiplayerServerWithExit(
            EventData eventData, CancellationToken token)
        {
            if (eventData is not null)
                return await GetOnlineRaceMultiplayerServerWithExit(eventData, token);

            var result = await MultiplayerServerInfoDownloader.GetRoute(SelectedSportProfile, lastRouteDetail.Id, token);

            token.ThrowIfCancellationRequested();

            if (result == null)
            {
                throw new EnterTrainingOrWatchException(FailReason.MultiplayerServerCheckFailed,
                    $"Downloading multiplayer server info failed for route :{lastRouteDetail.Id}",
                    I18n.Dashboard.Get("multiplayerConnectionFailedErrorMessage"));
            }

            return result;
        }
        
        private async Task<MultiplayerServerInfo> GetOnlineRaceMultiplayerServerWithExit(EventData onlineRace, CancellationToken token)
        {
            var result = await MultiplayerServerInfoDownloader.GetOnlineRace(SelectedSportProfile, onlineRace.Id, token);

            token.ThrowIfCancellationRequested();

            if (result == null)
            {
                throw new EnterTrainingOrWatchException(FailReason.MultiplayerServerCheckFailed,
                    $"Downloading multiplayer server info failed for online race :{onlineRace.Id}",
                    I18n.Dashboard.Get("multiplayerConnectionFailedErrorMessage"));
            }

            return result;
        }

        /// <summary>
        /// Spectating always uses the desktop screen type, whatever the platform.
        /// </summary>
        private SpectatorScreenDesktop CreateAndInitSpectatorScreen(TrainingScreenSettings settings)
        {
            var spectatorScreen = UIRect.Create<SpectatorScreenDesktop>();
            spectatorScreen.Controller.Initialize(settings);
            return spectatorScreen;
        }
        
        /// <summary>
        /// Builds the platform variant of the training screen and initializes it. If initialization
        /// throws, it closes the half-built screen and rethrows the original exception, so the
        /// caller logs it and shows an error.
        /// </summary>
        private static TrainingScreenBase CreateAndInitTrainingScreen(TrainingScreenSettings settings)
        {
            TrainingScreenBase trainingScreen = null;

            try
            {
                trainingScreen = UIScreen.CreateScreen<TrainingScreenBase,
                    TrainingScreenDesktop, TrainingScreenMobile, TrainingScreenAppleTv>();

                trainingScreen.Controller.Initialize(settings);
                return trainingScreen;
            }
            catch (Exception)
            {
                // Tries to close through the controller first, and closes the screen object
                // directly if that also throws. The throw below always rethrows the original
                // exception, not the cleanup error.
                try
                {
                    if (trainingScreen != null)
                        trainingScreen.Controller.Close();
                }
                catch
                {
                    if (trainingScreen != null)
                        trainingScreen.Close();
                }

                throw;
            }
        }

        /// <summary>
        /// Expands the route only for multi-lap events, using the event's lap count. A null event
        /// or a single-lap event returns the route unchanged.
        /// </summary>
        private static RouteDetailData CheckAndCreateMultiLapRoute(RouteDetailData route, EventData eventData)
        {
            if (eventData == null)
                return route;

            return eventData.IsMultiLap ? MultiLapRouteUtils.CreateMultiLapRouteDetail(route, eventData.Laps) : route;
        }

        /// <summary>
        /// Navigation is updated after the indicator appears and again after it hides, so it always
        /// reflects whether loading is in progress.
        /// </summary>
        public void ShowProgress(UnityAction cancelAction)
        {
            View.ShowWaitingIndicator(cancelAction);
            View.UpdateNavigation();
        }

        public void HideProgress()
        {
            View.HideWaitingIndicator();
            View.UpdateNavigation();
        }

        public void SetProgressLabel(string label)
        {
            View.SetProgressLabel(label);
        }

        /// <summary>
        /// Task.WhenAll runs all downloads concurrently and returns their results in partner order.
        /// If any download task throws, WhenAll throws and the whole start fails.
        /// </summary>
        private async Task<List<ActivityApiData>> DownloadVirtualPartnersActivities(
            IEnumerable<VirtualPartnerData> virtualPartners,
            CancellationToken token)
        {
            var downloadActivityTasks = virtualPartners.Select(
                virtualPartner => activityManager.GetActivityFromApi(virtualPartner.ActivityId, token));

            return (await Task.WhenAll(downloadActivityTasks)).ToList();
        }

        /// <summary>
        /// Race mode lives in user settings, not in this controller, so it persists and is reread
        /// on every access.
        /// </summary>
        public bool RaceMode
        {
            get => userManager.GetSettings().RaceMode;
            set => userManager.Save(s => { s.RaceMode = value; });
        }

        public void ShowUserSettings()
        {
            var userProfileScreen = UIScreen.CreateScreen<UserProfileScreenBase,
                UserProfileScreenDesktop, UserProfileScreenMobile, UserProfileScreenAppleTv>();
            ScreensController.Push(userProfileScreen);
        }

        /// <summary>
        /// Hands the partners screen the route dashboard controller and the current routeId, so its
        /// choices apply to the route shown on the dashboard.
        /// </summary>
        public void ShowVirtualPartners()
        {
            var screen = VirtualPartnersScreenBase.CreateScreen();
            screen.Controller.RouteDashboardController = RouteDashboardController;
            screen.Controller.SelectedRouteId = routeId;
            ScreensController.Push(screen);
        }

        public void ShowRunningKbPage()
        {
            UIUtils.NavigateUrlOrShowDialog("https://bit.do/kb-running", View.GetComponentInChildren<DialogsView>());
        }

        /// <summary>
        /// With no in-app purchase manager available, it opens the web purchase page for the user.
        /// Otherwise it shows the in-app dialog with the store's localized price.
        /// </summary>
        public void ShowSubscriptionByPlatform()
        {
            if (iapSubscriptionManager == null)
            {
                ShowSubscriptionWebPage();
                return;
            }

            ShowSubscriptionDialog();
        }

        private void ShowSubscriptionDialog()
        {
            View.ShowSubscriptionDialog(iapSubscriptionManager.LocalizedPriceString);
        }

        private void ShowSubscriptionWebPage()
        {
            Application.OpenURL(SydenorUris.GetUrlForBuyOrExtendLicence(userManager.GetUser().Username));
        }

        public RacePasswordDialog ShowEventPasswordDialog()
        {
            return View.ShowRacePasswordDialog();
        }

        /// <summary>
        /// Shows progress with no cancel action. The store's callback hides it, showing an error
        /// first when the result is false. The catch block covers an exception thrown synchronously
        /// by Restore, showing the exception message.
        /// </summary>
        public void RestoreSubscription()
        {
            try
            {
                ShowProgress(null);
                SetProgressLabel(I18n.Dashboard.Get("restorePurchaseLabel"));

                log.Info("Initiating product restore");

                iapSubscriptionManager.Restore(result =>
                {
                    log.Info($"Restore completed: {result}");

                    if (result == false)
                    {
                        FlashMessageFactory.CreateError(I18n.Dashboard.Get("restorePurchaseFailedErrorMessage"),
                            FlashMessageLocation.Bottom, 6f).Show();   
                    }

                    HideProgress();
                });
            }
            catch (Exception ex)
            {
                log.Error(ex, "Restoring subscription failed: " + ex.Message);

                FlashMessageFactory.CreateError(
                        I18n.Dashboard.Get("restorePurchaseFailedDetailErrorMessage", ex.Message),
                        FlashMessageLocation.Bottom, 6f)
                    .Show();

                HideProgress();
            }
        }

        /// <summary>
        /// Shows progress until the store's callback runs. A success bound to another user shows a
        /// 10-second warning. A deferred purchase shows an info message. A user cancel shows
        /// nothing. Any other failure shows an error built from the result. A synchronous exception
        /// from Purchase is shown and hides the progress.
        /// </summary>
        public void PurchaseSubscription()
        {
            try
            {
                ShowProgress(null);
                SetProgressLabel(I18n.Dashboard.Get("subscriptionPurchaseProgressLabel"));

                iapSubscriptionManager.Purchase(result =>
                {
                    if (result.Success)
                    {
                        // A successful purchase can belong to a different user id than the one
                        // logged in, so the user is warned instead of told that it succeeded.
                        if (result.SubscribedUserId != userManager.GetUser().Id)
                        {
                            FlashMessageFactory
                                .CreateWarning(I18n.Dashboard.Get("storeSubscriptionBoundToOtherUserWarningMessage"),
                                    FlashMessageLocation.Bottom, 10f)
                                .Show();
                        }
                    }
                    else if (result.PurchaseDeferred)
                    {
                        FlashMessageFactory.Create(I18n.Dashboard.Get("subscriptionDeferredPurchaseMessage"),
                            FlashMessageType.Info, FlashMessageLocation.Bottom, 6f).Show();
                    }
                    else if (!result.Cancelled)
                    {
                        var errorMessage = IapSubscriptionManager.GetErrorMessage(result);
                        FlashMessageFactory.CreateError(
                            I18n.Dashboard.Get("subscriptionPurchaseFailedErrorMessage", errorMessage),
                            FlashMessageLocation.Bottom, 6f).Show();
                    }

                    HideProgress();
                });
            }
            catch (Exception ex)
            {
                FlashMessageFactory.CreateError(
                        I18n.Dashboard.Get("subscriptionPurchaseFailedErrorMessage", ex.Message),
                        FlashMessageLocation.Bottom, 6f)
                    .Show();
                HideProgress();
            }
        }

        /// <summary>
        /// Records the route id for crash metadata and shows the cached detail. An invalid cached
        /// detail shows an error and is treated as none. A null detail clears the chart and map
        /// until RouteDetailRefreshedMessage delivers this route.
        /// </summary>
        public void SetRoute(RouteInfoData routeInfo)
        {
            loggingManager.SetUserMetadata("routeId", routeInfo.Id.ToString());
            routeId = routeInfo.Id;
            var routeDetail = routeManager.GetRouteDetail(routeId);

            if (routeDetail != null && !CheckRouteDetailValidity(routeDetail))
            {
                FlashMessageFactory.CreateError(I18n.Dashboard.Get("routeWrongDataError"), FlashMessageLocation.Bottom,
                    6f).Show();
                routeDetail = null;
            }

            SetRouteDetail(routeDetail);
        }

        /// <summary>
        /// Replaces the cache and always updates the altitude chart. The map is updated only on the
        /// route tab. For a non-null detail, an AR file fetch is started without awaiting, so this
        /// method returns before the fetch completes.
        /// </summary>
        private void SetRouteDetail(RouteDetailData routeDetail)
        {
            lastRouteDetail = routeDetail;
            AltitudeChartController.SetData(routeDetail, userManager.GetUser().UnitSystem);
            if (View.TrainingTypeToggleBar.SelectedIndex == (int) DashboardTrainingType.Route)
            {
                Map.SetData(routeDetail);
            }

            if (routeDetail != null)
                arManager.GetARFileAsync(routeDetail.RouteInfo, CancellationToken.None);
        }

        #region Messages

        /// <summary>
        /// Each handler returns early once the controller is destroyed, because messages can still
        /// arrive after that.
        /// </summary>
        void IHandle<UserRefreshedMessage>.Handle(UserRefreshedMessage message)
        {
            if (IsDestroyed)
                return;

            View.SetUserData(message.User);
            View.SetSubscription(message.User.Subscription);
        }

        /// <summary>
        /// Ignores details for other routes. A null detail shows an error only when no detail for
        /// this route is cached. A valid detail replaces the current one, and an invalid detail
        /// shows an error and clears the display.
        /// </summary>
        void IHandle<RouteDetailRefreshedMessage>.Handle(RouteDetailRefreshedMessage message)
        {
            if (IsDestroyed)
                return;

            if (message.RouteId != routeId)
                return;

            if (message.RouteDetail == null)
            {
                if (lastRouteDetail != null && routeId == lastRouteDetail.Id)
                    return;

                FlashMessageFactory.CreateError(I18n.Dashboard.Get("routeDownloadFailedError"),
                    FlashMessageLocation.Bottom, 6f).Show();
            }
            else
            {
                if (CheckRouteDetailValidity(message.RouteDetail))
                {
                    SetRouteDetail(message.RouteDetail);
                }
                else
                {
                    FlashMessageFactory.CreateError(I18n.Dashboard.Get("routeWrongDataError"),
                        FlashMessageLocation.Bottom, 6f).Show();
                    SetRouteDetail(null);
                }
            }
        }

        /// <summary>
        /// Switches to the online race tab if needed, then selects the event sent by the monitoring
        /// message.
        /// </summary>
        void IHandle<MonitoringSelectOnlineRaceMessage>.Handle(MonitoringSelectOnlineRaceMessage message)
        {
            if (IsDestroyed)
                return;

            if (View.TrainingTypeToggleBar.SelectedIndex != (int) DashboardTrainingType.OnlineRace)
                View.TrainingTypeToggleBar.SelectedIndex = (int) DashboardTrainingType.OnlineRace;

            OnlineRacesDashboardViewController.SelectedEventChanged(message.onlinerace);
        }

        /// <summary>
        /// Does nothing unless both the event id and the event type are present. Both are copied to
        /// the start list controller before the screen is pushed.
        /// </summary>
        public void ShowStartList(int? eventId, EventType? eventType)
        {
            if (!eventId.HasValue || !eventType.HasValue)
                return;

            var screen = UIScreen.CreateScreen<StartListScreenBase, StartListScreenDesktop, StartListScreenMobile,
                StartListScreenDesktop>();

            screen.Controller.Id = eventId.Value;
            screen.Controller.EventType = eventType.Value;

            ScreensController.Push(screen);
        }

        #endregion
    }
}
