/*
 * Runs the in-ride screen for route rides. From the settings it builds an online race, a group
 * ride or a plain route training. It then wires splits, virtual partners and a network controller
 * to that training, and either starts at the event start time or waits for a manual or automatic
 * start. Each Unity Update runs a fixed sequence: time sync, latency warning, finish confirmation,
 * countdown, network tick, button and list refreshes, then the training tick. If the training tick
 * closes the screen, the warm-up, cool-down and video steps are skipped. Training and network
 * events feed shared fields (splitsChecker, multiLapBestLap, needsUpdateRidersList, countDown)
 * that later ticks read, and finishing or closing unhooks those handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using MPCommon.Messages;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.AR;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Event;
using Sydenor.Backend.Network;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.GroupRide;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.CurrentValues;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Training.Dialog;
using Sydenor.UI.Training.Statistics;
using Sydenor.UI.Training.Magnet;
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using Sydenor.Backend.Device;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.Drafting;
using Sydenor.UI.Activity;
using Sydenor.UI.Activity.GroupRide;
using Sydenor.UI.Activity.MultiLap;
using Sydenor.UI.Device;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.Menu;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.RidersList;
using Sydenor.UI.Training.Splits;
using Sydenor.UI.Video;
using PeldaRia.Utils.Clocks;
using UnityEngine;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.Analytics.GoogleAnalytic;
using Sydenor.UI;
using PeldaRia;

namespace Sydenor.UI.Training
{
    /// <summary>
    /// Controls the behavior of the Training screen (both mobile and desktop).
    /// Times are updated periodically following a predefined order (see the Update() method) by calling internal methods that update each part.
    /// </summary>
    public class TrainingScreenController : BaseRouteTrainingScreenController
    {
        /// <summary>
        /// Seconds the non-event race countdown starts from; InitRaceCountdown seeds countDown with
        /// it and UpdateCountDown subtracts Time.deltaTime each frame until it reaches zero.
        /// </summary>
        private const int CountDownTimeSeconds = 5;
        /// <summary>
        /// Limit compared with networkController.ClientLatency in CheckNetworkLatency, which
        /// samples it at most once per second.
        /// </summary>
        private const int MaxClientLatency = 600;

        /// <summary>
        /// The counter must exceed this, so the warning appears on the 11th over-limit check in a
        /// row, which at one check per second is about 11 seconds.
        /// </summary>
        private const int LatencyWarningDisplayInterval = 10; // number of updates

        /// <summary>
        /// UpdateOnlineRaceTimeSync starts a new server time sync only once the current one expires
        /// in less than this.
        /// </summary>
        private static readonly TimeSpan SyncTimeRefreshTrigger = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Ticks when the latency checker was invoked last.
        /// </summary>
        private long lastLatencyCheckTimestamp = 0;
        
        /// <summary>
        /// Counts over-limit latency checks in a row; a reading at or under the limit, or showing
        /// the warning, resets it to zero.
        /// </summary>
        private int latencyOverMaximumCounter;

        /// <summary>
        /// The instance of the view presenting the screen.
        /// </summary>
        private TrainingScreenBase Screen => screen as TrainingScreenBase;
        
        /// <summary>
        /// Resolved in Awake; SelectedBikeType and InitMovingChekcer read it, so it must be set
        /// before they run.
        /// </summary>
        private DeviceSetManager deviceSetManager;

        private GoogleAnalytics googleAnalytics;

        /// <summary>
        /// The main instance of training.
        /// </summary>
        private RouteTraining Training => training as RouteTraining;

        private bool resumeTrainingOnForeground = false;

        /// <summary>
        /// Non-null only for online races; OnlineRaceMode, DraftingEnabled, InitSplits and the
        /// multi-lap code all branch on it.
        /// </summary>
        private EventData OnlineRace => settings.EventData;

        private GroupRideData GroupRide => settings.GroupRide;
                
        private GroupRideTraining GroupRideTraining => training as GroupRideTraining;

        /// <summary>
        /// Prefers the online race and falls back to the group ride cast to EventData, so event
        /// timing works for both; SecondsToStart needs one of them to be set.
        /// </summary>
        private EventData EventData => OnlineRace ?? (EventData) GroupRide;

        /// <summary>
        /// Stays null unless InitSplits creates it for an online race or a non-event time trial;
        /// OnRiderPassSplit and UpdateSplits then do nothing.
        /// </summary>
        private SplitsChecker splitsChecker = null;
        /// <summary>
        /// Splits in the order RouteUtils returns them; SetSplitResults hands a copy sorted by
        /// distance to the checker, and the last index here is treated as the finish split.
        /// </summary>
        private List<RouteDetailSplitData> splits;

        // training sessions
        private WarmupTraining warmUp = null;

        /// <summary>
        /// Non-null only between StartCoolDown and FinishCoolDown; while it or warmUp is set,
        /// auto-start and auto-resume are suppressed.
        /// </summary>
        private CooldownTraining coolDown = null;

        /// <summary>
        /// Shortest lap seen so far in a multi-lap race; it feeds the lap popup and the
        /// MultiLapResultData on the activity screen.
        /// </summary>
        private Lap multiLapBestLap;

        private bool TimeTrailMode
        {
            // Outside events, race mode alone makes this true. In event mode or non-race mode it
            // follows the online race's Drafting flag, and is false without an online race.
            get
            {
                if (EventMode || !RaceMode) return OnlineRace?.Drafting ?? false;
                return true;
            }
        }

        /// <summary>
        /// Race mode set by user.
        /// </summary>
        public bool RaceMode => settings.RaceMode;

        public bool OnlineRaceMode => settings.EventData != null;

        public bool GroupRideMode => settings.GroupRide != null;

        public bool WarmUpEnabled => userSettings.WarmUpEnabled;

        public bool CoolDownEnabled => userSettings.CoolDownEnabled;

        BikeType SelectedBikeType => deviceSetManager.BikeDeviceSet?.BikeType ?? BikeType.Unspecified;

        private bool DraftingEnabled
        {
            // Drafting needs the cycling profile. Group rides always draft, online races follow
            // their Drafting flag, and other rides draft only when not in race mode.
            get
            {
                if (SelectedSportProfile != SportProfile.Cycling) return false;
                if (GroupRideMode) return true;
                if (OnlineRaceMode) return OnlineRace.Drafting;
                return !RaceMode;
            }
        }

        /// <summary>
        /// Return true if we should use magnet mode.
        /// Used in magnet group rides for all riders except the leader.
        /// </summary>
        bool UseMagnetMode
        {
            get
            {
                // Only a magnet-mode group ride with a GroupRideTraining qualifies, and the main
                // rider must not be the leader.
                if (GroupRideMode && GroupRide.Mode == Sydenor.Backend.Event.GroupRideMode.Magnet)
                {
                    return !GroupRide.LeaderId.Equals(Training?.MainRider?.UserId) && GroupRideTraining != null;
                }
                return false;
            }
        }

        // menu handlers
        public TrainingAltitudeChartController AltitudeChartController { get; set; }
        public DetailAltitudeChartController DetailAltitudeChartController { get; set; }
    
        public CurrentValuesViewController CurrentValuesViewController { get; set; }

        public NearbyRidersController NearbyRidersController { get; set; }

        public StatisticsController StatisticsController { get; set; }

        public SplitResultsViewController SplitsController { get; set; }
        
        public float UIScale => userManager.GetSettings().UIScale;

        /// <summary>
        /// Flag if a video is available for this route.
        /// </summary>
        public bool VideoAvailable => RouteData?.RouteInfo.HasVideo ?? false;

        /// <summary>
        /// Set when the altitude pin is dragged. UpdateVideoPlayerControl re-enables video updates
        /// 0.5 s later and resets this to DateTime.MinValue, its default, which means nothing is
        /// pending.
        /// </summary>
        private DateTime lastDistanceChanged;
        
        /// <summary>
        /// Positive before the event start and negative after it, computed against the server clock
        /// rather than the local one.
        /// </summary>
        private double SecondsToStart => (EventData.StartTimeUtc - eventManager.ServerTimeUtc).TotalSeconds;
        
        /// <summary>
        /// float.MinValue means no countdown has started. InitRaceCountdown seeds it only from that
        /// value, UpdateWarmup ends the warm-up once it changes, and UpdateCountDown returns early
        /// while it is at or below zero.
        /// </summary>
        private float countDown = float.MinValue;

        #region Initialization
        
        /// <summary>
        /// Handler wired to SplitsChecker.SplitPassed. It refreshes the split view with forceCreate
        /// true, records the time on the training and, in an online race, reports a valid index to
        /// the server.
        /// </summary>
        private void OnRiderPassSplit(int splitIndex)
        {
            if (splitsChecker == null) return;
            RouteDetailSplitData split = splitsChecker.GetSplit(splitIndex);
            List<UserSplitResultData> results = splitsChecker.GetSplitResults(splitIndex);
            double trainingTime = GetTrainingTime();
            
            log.Info($"Rider passed split, index: {splitIndex}, time: {trainingTime}, results: {results != null}");
            
            if (SplitsController != null)
            {
                SplitsController.UpdateSplit(split, results, Training.MainRider, trainingTime, true, OnlineRaceMode);
            }
            Training.SetSplitResult(split.Distance, trainingTime);
            var online = networkController as NetworkControllerRaceRide;
            if (online != null && splitIndex != -1) online.SetSplitResult(splitIndex, Training.MainRider.UserId, TimeSpan.FromSeconds(trainingTime));

            // LapFinishIndex is zero-based. With 3 laps, index 2 is the final lap, and index 0
            // moves the indicator to lap 2 of 3.
            if (IsMultiLap && split.IsLapFinish)
            {
                int laps = OnlineRace.Laps;
                bool isFinalLap = split.LapFinishIndex + 1 == laps;
                Lap lap = CreateLap();
                if (lap != null)
                {
                    // A lap replaces the best only when strictly shorter. On the first lap the
                    // best is still null here, so ShowLap gets no best and the first lap becomes
                    // best below.
                    if (multiLapBestLap != null && multiLapBestLap.Duration > lap.Duration)
                    {
                        multiLapBestLap = lap;
                    }

                    Screen.ShowLap(lap, multiLapBestLap, split.LapFinishIndex + 1, laps);
                }

                if (isFinalLap)
                {
                    Screen.TrainingTimeView.ShowLapIndicator(false);
                }
                else
                {
                    Screen.TrainingTimeView.SetLapIndicator(split.LapFinishIndex + 2, laps);
                }

                if (multiLapBestLap == null)
                {
                    multiLapBestLap = lap;
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Subsequent crash reports carry the screen name; ResetCrashReporterHandler clears
            // other metadata when the screen closes.
            SetCrashHandlerScreenName("training");
            deviceSetManager = IoC.Get<DeviceSetManager>();
            googleAnalytics = IoC.Get<GoogleAnalytics>();
        }

        protected override void Start()
        {
            base.Start();
            TrainingScreenDesktop desktopScreen = screen as TrainingScreenDesktop;
            if (desktopScreen != null)
            {
                desktopScreen.ChangeViewButton.OnClick.AddListener(() =>
                {
                    analytics.ViewChangeClick();
                });
            }
            var user = userManager.GetUser();
            // Both altitude charts need the route and unit system before any UpdateChart call from
            // UpdateTraining.
            DetailAltitudeChartController.SetData(RouteData, user.UnitSystem);
            AltitudeChartController.SetData(RouteData, user.UnitSystem, Training.Race);

            if (DraftingEnabled)
            {
                Screen.DraftingIndicatorView.SetDraftingPositions(1, 15, 3);
            }

            // An event already past its start time begins at once. Otherwise a warm-up fills the
            // wait, and UpdateCountDown starts the training later.
            if (EventMode)
            {
                if ((EventData.StartTimeUtc - eventManager.ServerTimeUtc).TotalMilliseconds <= 0)
                {
                    StartTraining();
                }
                else
                {
                    StartWarmUp();
                }
            }
            else
            {
                // Non-event rides wait for the start dialog, while TryAutoStartTraining polls
                // until StartTrainingInternal cancels it.
                Screen.ShowStartTrainingDialog();
                InvokeRepeating(nameof(TryAutoStartTraining), TryAutoStartDelay, TryAutoStartInterval);
            }

            ViewMode = TrainingViewMode.Map;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public void ShowDeviceScreen()
        {
            ScreensController.Push(BuildConfig.IsLorvavoApp ? UIRect.Create<LorvaVoDeviceScreen>() : PairedDevicesScreenFactory.CreateScreen(SelectedSportProfile));
        }
        
        public override void Initialize(TrainingScreenSettings settings)
        {
            // Everything after base.Initialize reads Training, so the training must exist once it
            // returns. SetMultiplayer needs the splits list, so InitSplits must run first.
            base.Initialize(settings);
            InitSplits();
            InitView();
            InitVirtualPartners();
            SetTestRiders();
            SetMultiplayer(settings.MultiplayerServerInfo);
            Screen.CreateCurrentValuesView();
            playbackHelper = new TrainingPlaybackHelper(video, arController);
        }

        protected override void InitAnalytics()
        {
            // All optional features start as off; StartWarmUp, StartCoolDown and
            // CheckLongInactivityAndClose switch their flags on later.
            analytics = new TrainingScreenAnalytics("TrainingScreen");
            analytics.Race(RaceMode);
            analytics.AR(ArData != null);
            analytics.WarmUp(false);
            analytics.CoolDown(false);
            analytics.AutoStop(false);
        }
        
        private void InitSplits()
        {
            splits = RouteUtils.InitSplitsFromRoute(RouteData);
            // Online races start the checker with no stored results, which arrive from the server
            // via OnlineRaceNetworkController_OnSplitDataChanged. Local time trials use the
            // results passed in settings, and other rides get no checker.
            if (OnlineRace != null)
            {
                SetSplitResults(null);
            }
            else if (!EventMode && TimeTrailMode)
            {
                SetSplitResults(settings.SplitResults);
            }
        }

        protected override void InitTraining()
        {
            if (OnlineRace != null)
            {
                BikeType bikeType = SelectedBikeType;
                // Time trial bikes are not allowed in drafting online races, so the rider uses a
                // road bike and its weight; DoFinishTraining restores the selected bike's weight
                // afterwards.
                if (OnlineRace.Drafting &&
                    SelectedBikeType == BikeType.TimeTrial)
                {
                    bikeType = BikeType.Road;
                    DeviceEnvironment.GetInstance().BikeWeight = BikeType.Road.BikeWeight();
                    Screen.ShowTimeTrialBikeNotAllowed();
                }
                
                training = trainingManager.CreateOnlineRaceTraining(RouteData, OnlineRace, SelectedSportProfile, bikeType);
            }
            else if (GroupRide != null)
            {
                training = trainingManager.CreateGroupRiderTraining(RouteData, GroupRide, SelectedBikeType);
            }
            else
            {
                training = trainingManager.CreateRouteTraining(RouteData, SelectedSportProfile, SelectedBikeType, RaceMode);
            }

            // connect virtual riders management
            Training.RiderAdded += Training_RiderAdded;
            Training.RiderRemoved += Training_RiderRemoved;
            
            foreach (var rider in Training.AllRiders)
            {
                updateResolver.AddRider(rider);
            }
        }

        protected override void InitMovingChekcer()
        {
            // Auto-pause, auto-resume and long-inactivity close all rely on this checker reporting
            // through OnMovingChanged.
            movingChecker = new MovingChecker(Training.MainRider, deviceSetManager)
            {
                MovingChangedAction = OnMovingChanged
            };
        }
        
        protected override void InitVideo()
        {
            base.InitVideo();
            if (video != null)
            {
                video.Rider = Training?.MainRider;
            }
            
            TrainingScreenDesktop desktopScreen = Screen as TrainingScreenDesktop;
            if (desktopScreen != null)
            {
                // Switching views only makes sense when a video exists.
                desktopScreen.ChangeViewButton.Active = video != null;
            }
        }
        
        private void InitView()
        {
            if (OnlineRace != null)
            {
                // Online races remove the find-rider panel; ShowMenu and GetRidersList check
                // FindRiderView for null before using it.
                Destroy(Screen.FindRiderView.gameObject);
            }
            AltitudeChartController.RouteLength = RouteData.RouteInfo.Length;
            AltitudeChartController.AllowPinDrag = !RaceMode;

            AltitudeChartController.SetUpdateResolver(updateResolver);

            NearbyRidersController.OnlineRaceMode = OnlineRaceMode;
            NearbyRidersController.SetUpdateResolver(updateResolver);
            
            Screen.UpdatePauseButton(RaceMode);
            Screen.UpdateLapButton(IsMultiLap);
            if (IsMultiLap)
            {
                // Starting lap number from the rider's current distance. With a 30000 m route, 3
                // laps and the rider at 12500, lap length is 10000, the integer division gives 1,
                // and the view shows lap 2 of 3.
                var lap = RouteData.RouteInfo.Length / OnlineRace.Laps;
                var minLap = (int)(Training.MainRider.RouteDistance / lap);
                Screen.InitCurrentLapView(minLap + 1, OnlineRace.Laps);
            }
        }

        private void InitVirtualPartners()
        {
            // Virtual partners are never added to events, nor when settings list none.
            if (EventMode) return;

            // load virtual partner data
            if (settings.VirtualPartners == null || settings.VirtualPartners.Count <= 0) return;

            analytics.VirtualPartners(settings.VirtualPartners?.Count ?? 0);
            loggingManager.SetUserMetadata("partners", settings.VirtualPartners?.Count.ToString());

            int colorIndex = 0;
            // Entries without activity data are skipped and do not use up a colour. Colours cycle
            // by modulo, so the fourth partner reuses the first colour when only three are
            // defined.
            foreach (KeyValuePair<VirtualPartnerData, ActivityApiData> rider in settings.VirtualPartners)
            {
                if (rider.Value != null)
                {
                    VirtualRider vRider = new VirtualRider(rider.Key, rider.Value, Training.Route, SelectedSportProfile);
                    vRider.SetSkinColor(Colors.SkinColors[colorIndex % Colors.SkinColors.Length]);
                    vRider.SetUserColor(Colors.RiderColors[colorIndex % Colors.RiderColors.Length]);
                    Training.AddVirtualRider(vRider);
                    colorIndex++;
                }
            }
        }
        
        public void SearchRiders(string s)
        {
            Screen.ReloadRidersList(GetRidersList());
        }

        /// <summary>
        /// Returns 0 for an unknown rider id, and SingleOrDefault throws if two riders share it.
        /// Ranking counts riders strictly further along plus one, so equal distances share a rank.
        /// </summary>
        public int GetRiderRank(int riderId, int userId, GenderFilter genderFilter)
        {
            IRouteRider rider = Training.AllRiders.SingleOrDefault(r => r.Id == riderId);
            if (rider == null) return 0;
            IEnumerable<IRouteRider> riders = genderFilter == GenderFilter.All ? Training.AllRiders : Training.AllRiders.Where(r => genderFilter == GenderFilter.Men ? r.Gender == UserGender.Male : r.Gender == UserGender.Female);
            if (OnlineRaceMode)
            {
                // In online races, riders already finished are counted from the finish split
                // results instead of by distance. With 2 unfinished riders ahead and 3 finished,
                // the rank is 6.
                return riders.Count(r => !r.IsAtFinish && r.RouteDistance > rider.RouteDistance) + 1 + (splitsChecker?.FinishSplitResults?.Count ?? 0);
            }
            else
            {
                return riders.Count(r => r.RouteDistance > rider.RouteDistance) + 1;
            }
        }

        public void SkipToRider(int riderId)
        {
            IRouteRider rider = Training.AllRiders.SingleOrDefault(r => r.Id == riderId);
            if (rider == null) return;
            // Teleports the main rider to the chosen rider's distance; the next ticks then see the
            // new position.
            Training.MainRider.RouteDistance = rider.RouteDistance;
        }

        private void SetSplitResults(IEnumerable<RouteSplitResultData> splitResults)
        {
            var sortedSplits = splits?.OrderBy(s => s.Distance).ToList();
            // Stored results are sorted by split distance, and each split's user results by time
            // so the fastest comes first. A null input stays null.
            var sortedResults = splitResults?.OrderBy(r => r.Distance).ToList();
            if (sortedResults != null)
            {
                foreach (var splitResult in sortedResults)
                {
                    splitResult.UserResults = splitResult.UserResults?.OrderBy(r => r.Time).ToList();
                }
            }
            // The checker starts from the main rider's current distance and reports passes through
            // OnRiderPassSplit.
            splitsChecker = new SplitsChecker(sortedSplits, sortedResults, Training.MainRider.RouteDistance)
            {
                SplitPassed = OnRiderPassSplit
            };
        }
        
        public void SetTestRiders()
        {
        }

        private void SetMultiplayer(MultiplayerServerInfo serverInfo)
        {
            // Without server info no network controller is created. Later code checks
            // networkController for null before using it in most places.
            if (serverInfo == null)
            {
                FlashMessageFactory.Create(I18n.Other.Get("netMultiplayerInitializeFail"), FlashMessageType.Warning, FlashMessageLocation.Bottom, 6).Show();
                return;
            }

            log.Info("setting up multiplayer serverinfo:" + serverInfo.ConnectionString);

            if (OnlineRaceMode)
            {
                // The controller class matches the mode. Every variant gets the platform and app
                // version joined by "//" as its client identifier.
                var online = new NetworkControllerRaceRide((training as RaceTraining), SelectedSportProfile, splits.ToArray(), serverInfo.ConnectionString, PlatformMethods.GetPlatform() + "//" + Application.version);
                online.SplitDataChanged += OnlineRaceNetworkController_OnSplitDataChanged;
                networkController = online;
            }
            else if (GroupRideMode)
            {
                networkController = new NetworkControllerGroupRide(training as GroupRideTraining, serverInfo.ConnectionString, PlatformMethods.GetPlatform() + "//" + Application.version);
            }
            else
            {
                networkController = new NetworkControllerRide(Training, serverInfo.ConnectionString, PlatformMethods.GetPlatform() + "//" + Application.version);
            }
            // These handlers are removed again in EndNetworkConnection.
            networkController.RiderConnected += NetworkController_OnRiderConnected;
            networkController.RiderDisconnected += NetworkController_OnRiderDisconnected;
            networkController.ClientConnectionStateChanged += NetworkController_ConnectionStateChanged;
        }

        private void OnlineRaceNetworkController_OnSplitDataChanged(int splitIndex, List<UserSplitResultData> splitResults)
        {
            // Results for any split refresh the checker. Only the finish split, once the main
            // rider is at the finish, opens the results dialog.
            splitsChecker?.SetSplitResults(splitIndex, splitResults);
            bool isLastSplit = splitIndex == splits.Count - 1;
            if (Training.MainRider.IsAtFinish && isLastSplit)
            {
                UserSplitResultData userResult = splitResults.Find(r => r.UserId == userManager.GetUser().Id)?.UpdateRiderInfo(Training.MainRider);
                if (userResult != null)
                {
                    // Position is the user's index in the list sorted by time plus one, so the
                    // fastest entry gets 1.
                    int position = splitResults.OrderBy(r => r.Time).ToList().IndexOf(userResult) + 1;
                    userResult.Position = position;
                    Screen.ShowResultsDialog(splitResults, userResult);
                }
                else
                {
                    // Add an entry.
                    double time = ((RaceTraining) training).EventTime;
                    // The user is not yet in the server list, so a rank is computed from the local
                    // event time and a local entry is built for the dialog.
                    int position = SplitsHelper.GetSplitRank(time, splitResults, forceSort: true);
                    userResult = CreateUserResult(Training.MainRider, time, position);
                    Screen.ShowResultsDialog(splitResults, userResult);
                }
            }
        }

        private void NetworkController_OnRiderDisconnected(NetRider rider)
        {
            // In magnet mode a leader who finished lets the ride complete; any other leader
            // disconnect shows the warning dialog.
            if (UseMagnetMode && GroupRideTraining.IsLeader(rider))
            {
                if (rider.Status == RiderStatus.Finished)
                {
                    GroupRideTraining.LeaderFinished = true;
                }
                else
                {
                    Screen.ShowGroupRideLeaderDisconnectedDialog();
                }
            }

            Training.RemoveNetRider(rider);
        }

        private void NetworkController_OnRiderConnected(NetRider rider)
        {
            if (UseMagnetMode && GroupRideTraining.IsLeader(rider))
            {
                // The leader reconnected, so the warning shown on disconnect is hidden.
                Screen.HideGroupRideLeaderDisconnectedDialog();
            }

            Training.AddNetRider(rider);
            loggingManager.SetUserMetadata("net_riders", Training.NetRiders.Count.ToString());
        }

        private void Training_RiderAdded(IRider rider)
        {
            var routeRider = rider as IRouteRider;
            if (routeRider != null)
            {
                updateResolver.AddRider(routeRider);
            }

            // Only sets a flag; UpdateRidersListIfNeeded rebuilds the list once on the next frame,
            // however many riders changed.
            needsUpdateRidersList = true;
        }

        private void Training_RiderRemoved(int riderId)
        {
            updateResolver.RemoveRider(riderId);

            needsUpdateRidersList = true;
        }

        private void InitRaceCountdown()
        {
            // Repeated start requests do not restart a countdown already running.
            if (countDown == float.MinValue)
            {
                countDown = CountDownTimeSeconds;
            }
        }
        #endregion
        
        #region Handlers
        protected override void DoStartTraining()
        {
            // A non-event race first counts down, and UpdateCountDown calls StartTrainingInternal
            // at zero; every other case starts now.
            if (Training.Race && !EventMode)
            {
                InitRaceCountdown();
            }
            else
            {
                StartTrainingInternal();
            }

            Screen.HideDialog<StartTrainingDialog>();
        }
        
        private void StartTrainingInternal()
        {
            // An event does not start until the network controller has received its data;
            // UpdateCountDown keeps calling this each frame until it succeeds.
            if (EventMode && !networkController.DataReceived) return;
            
            if (!training.Start()) return;


            googleAnalytics.LogTrainingStart();
            loggingManager.SetUserMetadata("training", "YES");

            // From here on, warm-up, finish and the map follow the real training; the auto-start
            // polling stops.
            CancelInvoke(nameof(TryAutoStartTraining));
            Training.MainRider.FinishLineCrossed += MainRider_FinishLineCrossed;
            playbackHelper?.Resume();
            // map transition setup
            map.ZoomOutMode = false;  // kicks in zoom transition
            map.FollowedRider = Training.MainRider;

            if (GroupRideTraining != null)
            {
                GroupRideTraining.TrainingCompleted += OnTrainingCompleted;
                // A missing leader more than 5 s into the ride is treated as a leader who left
                // before the start.
                if (UseMagnetMode && GroupRideTraining.Leader == null && GroupRideTraining.TotalTime > 5)
                {
                    // Leader disconnected before start.
                    Screen.ShowGroupRideLeaderDisconnectedDialog();
                }

                if (Screen.MagnetView is DetailMagnetView detailMagnetView)
                {
                    detailMagnetView.MaxGapSeconds = (float)GroupRideTraining.MaxMagnetTimeGap;
                }
            }

            AltitudeChartController.MainRiderPositionChangedAction = d =>
            {
                // Clamps the pin to [0, length - 1]. On a 20000 m route, a drag to 25000 gives
                // 19999 and a drag to -10 gives 0.
                Training.MainRider.RouteDistance = Math.Max(0, Math.Min(RouteData.RouteInfo.Length - 1, d));  // stay in bounds

                TrainingScreenDesktop awesomeScreen = screen as TrainingScreenDesktop;
                if (awesomeScreen != null) awesomeScreen.UpdateNavigation();

                lastDistanceChanged = DateTime.UtcNow;
                if (video != null)
                {
                    // Video stops following distance until UpdateVideoPlayerControl sees 0.5 s
                    // without further drags.
                    video.VideoPlayerControl.AllowUpdate = false;
                }

                analytics.PinDistanceChange();
            };
            CurrentValuesViewController.Rider = Training.MainRider;
            
            TrainingScreenDesktop desktopScreen = Screen as TrainingScreenDesktop;
            if (desktopScreen != null) desktopScreen.UpdateNavigation();

            // Multiplayer - request split results
            if (training is EventTraining eventTraining
                && networkController is NetworkControllerRaceWatch 
                && eventTraining.EventTime > 10)
            {
                var online = networkController as NetworkControllerRaceWatch;
                online.RequestSplitResults((short)(splits.Count - 1));
            }
        }
        
        private void FinishGroupRide()
        {
            // Hides the magnet view before finishing, because UpdateMagnetView would otherwise
            // keep showing it while UseMagnetMode holds.
            Screen.MagnetView.Active = false;
            FinishTraining();
            Screen.ShowEndGroupRideDialog();
        }
        
        private void OnTrainingCompleted(object sender, EventArgs e)
        {
            FinishGroupRide();
        }

        protected override void TryAutoStartTraining()
        {
            // Auto-start is blocked while a warm-up or cool-down is active.
            if (warmUp == null && coolDown == null)
            {
                base.TryAutoStartTraining();
            }
        }
        
        public void EndRide(bool race)
        {
            // A running ride asks for confirmation. Otherwise every session is finished (the
            // warm-up and cool-down calls do nothing when absent) and the screen closes.
            if (training.IsRunning)
            {
                Screen.ShowEndTrainingConfirmationDialog(race);
            }
            else
            {
                FinishWarmUp();
                FinishTraining();
                FinishCoolDown();
                Close();
            }
        }

        public void PauseOrResume()
        {
            // Races cannot be paused or resumed by the user.
            if (RaceMode) return;

            if (training.IsPaused)
            {
                ResumeTraining();
            }
            else if (training.IsRunning)
            {
                PauseTraining();
            }
        }

        protected override void DoPauseTraining()
        {
            // Race trainings never pause, which also rules out the auto-pause path.
            if (Training.Race) return;

            base.DoPauseTraining();

            map.ZoomOutMode = true;

            // Pausing at the finish shows the finished dialog rather than the paused one.
            if (Training.MainRider.IsAtFinish)
            {
                Screen.ShowTrainingFinishedDialog();
            }
            else
            {
                Screen.ShowTrainingPausedDialog();
            }
        }
        
        protected override void DoResumeTraining()
        {
            // start the map 2 way transition
            map.ZoomOutMode = false;  // kicks in zoom transition

            Screen.HideDialog<TrainingPausedDialog>();
        }
        
        protected override void DoFinishTraining()
        {
            // When Finish reports failure, nothing is logged or unhooked.
            if (!training.Finish()) return;
            
            // Log Google Analytics
            googleAnalytics.LogTrainingFinish();
            
            // Log panorama usage
            if (arController != null && arController.PassedPanorama)
            {
                googleAnalytics.LogPanoramaUsed(RouteData.Id, userManager.GetSettings().AllowPanorama, GaPanoramaUsedEventBuilder.GaPanoramaUseMode.Training);
            }
            
            if (arController != null)
            {
                arController.Pause();
            }
            if (video != null)
            {
                video.VideoPlayer.Pause();
            }

            // Undoes the road-bike weight swap made in InitTraining for drafting online races.
            if ((OnlineRace?.Drafting ?? false) && Training.MainRider.BikeType != SelectedBikeType)
            {
                DeviceEnvironment.GetInstance().BikeWeight = SelectedBikeType.BikeWeight();
            }

            // Unhooks what InitTraining and StartTrainingInternal subscribed, so a finished
            // training no longer drives this screen.
            Training.MainRider.FinishLineCrossed -= MainRider_FinishLineCrossed;
            Training.RiderAdded -= Training_RiderAdded;
            Training.RiderRemoved -= Training_RiderRemoved;
            
            CurrentValuesViewController.Rider = null;

            if (GroupRideTraining != null)
            {
                GroupRideTraining.TrainingCompleted -= OnTrainingCompleted;
            }
        }

        public void RideAgain()
        {
            // Reset
            foreach (var rider in Training.AllRiders)
            {
                rider.BackToStart();
            }

            if (arController != null)
            {
                arController.RideAgain();
            }

            ResumeTraining();
        }
        #endregion
        
        public void StartWarmUp()
        {
            // Calling again while a warm-up runs does nothing; the current-values panel shows the
            // warm-up rider until FinishWarmUp clears it.
            if (warmUp != null) return;
            
            analytics.WarmUp(true);
            warmUp = trainingManager.CreateWarmUpTraining(SelectedSportProfile, SelectedBikeType, "Warm Up - " + RouteData.RouteInfo.Name);
            warmUp.Start();
            Screen.ShowWarmUpDialog(EventMode);
            CurrentValuesViewController.Rider = warmUp.MainRider;
        }

        public void FinishWarmUp()
        {
            if (warmUp == null) return;
            warmUp.Finish();
            warmUp = null;
            Screen.HideWarmUpDialog();
            CurrentValuesViewController.Rider = null;
        }

        public void StartCoolDown()
        {
            // Same guard as the warm-up: a second call while one runs does nothing.
            if (coolDown != null) return;
            
            analytics.CoolDown(true);
            coolDown = trainingManager.CreateCoolDownTraining(SelectedSportProfile, SelectedBikeType, "Cool Down - " + RouteData.RouteInfo.Name);
            coolDown.Start();
            Screen.ShowCooldownDialog();
            CurrentValuesViewController.Rider = coolDown.MainRider;
        }

        public void FinishCoolDown()
        {
            if (coolDown == null) return;
            coolDown.Finish();
            coolDown = null;
            Screen.HideCoolDownDialog();
            CurrentValuesViewController.Rider = null;
        }

        /// <summary>
        /// Closes the screen even if training was not completed.
        /// </summary>
        public void ForceClose()
        {
            log.Info("Closing training screen");
            
            // Teardown order: base close, clear crash metadata, clear the manager's trainings,
            // drop the network, then build the activity from the training before the sessions are
            // disposed.
            base.Close();
            ResetCrashReporterHandler();
            FinishTrainings();
            EndNetworkConnection();
            CreateActivityAndShowDetailScreen();

            // Manual dispose
            if (warmUp != null) warmUp.Dispose();
            if (Training != null) Training.Dispose();
            if (coolDown != null) coolDown.Dispose();
            
            analytics.Send();
        }

        public override void Close()
        {
            // In an online race not yet confirmed by the server, the confirmation dialog shows and
            // closing waits.
            if (ShowOnlineRaceConfirmDialog())
            {
                return;
            }

            ForceClose();
        }

        private bool ShowOnlineRaceConfirmDialog()
        {
            // True only when the main rider is at the finish of an online race and the race
            // controller has not confirmed the finish status.
            var shouldWaitForResponse =
                OnlineRaceMode &&
                Training.MainRider.IsAtFinish &&
                networkController is NetworkControllerRaceRide raceRideController &&
                !raceRideController.IsFinishStatusConfirmed;

            if (shouldWaitForResponse)
            {
                Screen.ShowEndOnlineRaceConfirmationDialog();
            }

            return shouldWaitForResponse;
        }

        private void ResetCrashReporterHandler()
        {
            loggingManager.SetUserMetadata("training", "NO");
            loggingManager.SetUserMetadata("partners", null);
            loggingManager.SetUserMetadata("net_riders", null);
        }

        private void FinishTrainings()
        {
            trainingManager.ClearAllTrainings();
        }

        private void EndNetworkConnection()
        {
            if (networkController != null)
            {
                networkController.RiderConnected -= NetworkController_OnRiderConnected;
                networkController.RiderDisconnected -= NetworkController_OnRiderDisconnected;
                networkController.ClientConnectionStateChanged -= NetworkController_ConnectionStateChanged;
                // The split-data handler exists only on the race-ride controller, so it is removed
                // only for that type.
                if (networkController is NetworkControllerRaceRide online)
                    online.SplitDataChanged -= OnlineRaceNetworkController_OnSplitDataChanged;
                // The field is cleared after EndClient, so the null checks elsewhere stop network
                // work after closing.
                networkController.EndClient();
                networkController = null;
            }
        }

        protected override bool AnimateViewModeChange()
        {
            // View changes animate only while a training is running.
            return training != null && training.IsRunning;
        }

        protected override void ChangeViewMode(TrainingViewMode mode)
        {
            base.ChangeViewMode(mode);
            TrainingScreenDesktop desktopScreen = Screen as TrainingScreenDesktop;
            if (desktopScreen != null) desktopScreen.UpdateChangeViewButton(mode);
        }

        protected override void CreateActivityAndShowDetailScreen()
        {
            if (CreateActivity(out ActivityData activity, out ActivityImportState importState))
            {
                MultiLapResultData multiLapResult = null;
                GroupRideResultData groupRideResult = null;

                // If not the group leader, show current performance.
                if (training is GroupRideTraining groupRideTraining && groupRideTraining.GroupRide.LeaderId != groupRideTraining.MainRider.UserId)
                {
                    var power = Training.MainRider.SamplesBuffers[SydenorAttribute.Power].Average;
                    var realityLevel = 100;
                    if (Training.MainRider.SamplesBuffers.ContainsKey(SydenorAttribute.RealityLevel))
                    {
                        realityLevel = (int) Training.MainRider.SamplesBuffers[SydenorAttribute.RealityLevel].Average;
                    }

                    groupRideResult = new GroupRideResultData(power, 100 - realityLevel);
                }
                else if (IsMultiLap && multiLapBestLap != null && Training.MainRider.IsAtFinish)
                {
                    // Finished multi-lap riders get the best lap and the average lap time, total
                    // time divided by the lap count.
                    multiLapResult = new MultiLapResultData(multiLapBestLap.Duration, training.Time / OnlineRace.Laps);
                }

                ShowActivityDetailScreen(activity, importState, multiLapResult, groupRideResult);
            }
        }

        private void ShowActivityDetailScreen(
            ActivityData activity, 
            ActivityImportState importState, 
            MultiLapResultData multiLapResult = null,
            GroupRideResultData groupRideResult = null)
        {
            ActivityDetailScreenBase activityDetailScreen = UIScreen.CreateScreen<ActivityDetailScreenBase, ActivityDetailScreenDesktop, ActivityDetailScreenMobile, ActivityDetailScreenDesktop>();
            // If SetActivityData throws, the error is logged, a flash message shows and the detail
            // screen is not pushed.
            try
            {
                activityDetailScreen.Controller.SetActivityData(activity, importState, Training.MainRider, training.Time, multiLapResult, groupRideResult);
                ScreensController.Push(activityDetailScreen);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Unable to show activity detail, SetActivityData failed");
                FlashMessageFactory.CreateError("Oops, something went wrong, unable to show activity detail.", FlashMessageLocation.Bottom, 6).Show();
            }
        }

        public Lap CreateLap()
        {
            // Returns null when no training exists, so callers must handle a null lap.
            Lap lap = null;
            if (training == null)
            {
                return lap;
            }

            lap = Training.Lap();
            analytics.Lap();

            return lap;
        }

        public override void ShowMenu()
        {
            MenuScreen screen = UIScreen.CreateScreen<MenuScreen, MenuScreenDesktop, MenuScreenMobile, MenuScreenDesktop>();
            MenuScreenController controller = screen.Controller;

            screen.Video.Active = RouteData.RouteInfo.HasVideo;
            controller.VideoAction = () => { ViewMode = TrainingViewMode.Video; };
            screen.Map.Active = RouteData.RouteInfo.HasVideo;
            controller.MapAction = () => { ViewMode = TrainingViewMode.Map; };
            // Race mode removes find-rider; otherwise it is disabled once the rider has finished.
            if (RaceMode)
            {
                screen.RemoveFindRiderButton();
            }
            else
            {
                screen.FindRider.Button.Interactable = !Training.MainRider.IsAtFinish;
                controller.FindRiderAction = Screen.ToggleFindRider;
                screen.FindRider.IsOn = Screen.FindRiderView != null && Screen.FindRiderView.Active;
            }

            screen.Statistics.IsOn = Screen.StatisticsView != null && Screen.StatisticsView.Active;
            controller.StatisticsAction = Screen.ToggleStatistics;

            // Multi-lap races count laps at lap-finish splits, so the manual lap button is
            // removed.
            if (IsMultiLap)
            {
                screen.RemoveLapButton();
            }
            else
            {
                controller.LapAction = () =>
                {
                    Lap lap = CreateLap();
                    Screen.ShowLap(lap);
                };
            }
            controller.EndRideAction = () => EndRide(RaceMode);
            controller.Race = Training.Race;

            ScreensController.Push(screen);
            // Buttons are disabled while the end-ride or paused dialog is open, and for a missing
            // or stopped training; the last flag marks the running profile.
            screen.Controller.SetDisabledButtons(Screen.EndRideConfirmationDialogDisplayed || Screen.TrainingPausedDialogDisplayed, (training == null) || training.IsRunning == false, SelectedSportProfile == SportProfile.Running);
        }

        protected override void OnMovingChanged(bool isMoving)
        {
            // Movement auto-resumes only a paused main training, and only when autoResume is set
            // and no warm-up or cool-down runs.
            if (warmUp == null && coolDown == null)
            {
                if (training != null && training.IsPaused && isMoving && autoResume) ResumeTraining();
            }
            if (isMoving) autoPaused = false;
        }

        protected override void Update()
        {
            // The order matters: the countdown can start the training before the network tick, and
            // a true result from UpdateTraining means the screen closed, so the remaining steps
            // are skipped.
            base.Update();

            UpdateOnlineRaceTimeSync();
            CheckNetworkLatency();
            UpdateFinishedStatusConfirmed();
            UpdateCountDown();
            UpdateNetworkController();
            UpdateLapButton();
            UpdateRidersListIfNeeded();
            UpdateMagnetView();

            if (UpdateTraining()) return;
            UpdateWarmup();
            UpdateCooldown();
            UpdateVideoPlayerControl();
        }

        private bool needsUpdateRidersList = false;

        private void UpdateOnlineRaceTimeSync()
        {
            // Only for prepared events more than a minute from the start, and only when the
            // current sync expires within 10 minutes.
            if (EventMode && training.IsPrepared &&
                SecondsToStart > 60 && // ignore synchronization when start time is soon
                eventManager.ServerTimeSynchronizationExpiresIn < SyncTimeRefreshTrigger) // ignore synchronization if server time is pretty accurate
            {
                eventManager.StartServerTimeSynchronization();
            }
        }
        
        private void CheckNetworkLatency()
        {
            if (networkController == null)
            {
                return;
            }
            
            // Compares ticks so the check runs at most once per second regardless of frame rate.
            if (DateTime.UtcNow.Ticks - lastLatencyCheckTimestamp < TimeSpan.TicksPerSecond)
            {
                // Invoke once per second.
                return;
            }

            lastLatencyCheckTimestamp = DateTime.UtcNow.Ticks;

            if (networkController.ClientLatency > MaxClientLatency)
            {
                latencyOverMaximumCounter++;
                if (latencyOverMaximumCounter > LatencyWarningDisplayInterval)
                {
                    UIFlashMessage flashMessage;
                    // With streamed video the warning names the sport's profile; any profile other
                    // than cycling or running throws ArgumentOutOfRangeException.
                    if (video != null && video.VideoSource == VideoSource.Stream)
                    {
                        switch (SelectedSportProfile)
                        {
                            case SportProfile.Cycling:
                                flashMessage = FlashMessageFactory.CreateWarning(I18n.Training.Get("latencyWarningDownloadVideoCycling"), FlashMessageLocation.Bottom, 6);
                                break;
                            case SportProfile.Running:
                                flashMessage = FlashMessageFactory.CreateWarning(I18n.Training.Get("latencyWarningDownloadVideoRunning"), FlashMessageLocation.Bottom, 6);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    else
                    {
                        flashMessage = FlashMessageFactory.CreateWarning(I18n.Training.Get("latencyWarning"), FlashMessageLocation.Bottom, 6);
                    }

                    flashMessage.Show();
                    
                    latencyOverMaximumCounter = 0;
                }
            }
            else
            {
                latencyOverMaximumCounter = 0;
            }
        }

        public List<RiderWrapper> GetRidersList()
        {
            // Riders are ordered by distance, furthest first, then filtered by a case-insensitive
            // substring match on the long name when search text exists.
            var list = Training.AllRiders
                .OrderByDescending(r => r.RouteDistance)
                .Select(r => r.ConvertToWrapperClass());

            var searchText = Screen.FindRiderView != null ? Screen.FindRiderView.SearchInputField.Text : null;
            if (!string.IsNullOrEmpty(searchText))
            {
                list = list.Where(r => r.NameLong.ToLower().Contains(searchText.ToLower()));
            }

            return list.ToList();
        }

        private void UpdateFinishedStatusConfirmed()
        {
            if (OnlineRaceMode && networkController is NetworkControllerRaceRide ride)
            {
                // The end-race dialog replaces the confirmation dialog only when one was actually
                // hidden, so it shows once.
                if (ride.IsFinishStatusConfirmed && Screen.HideEndOnlineRaceConfirmationDialog())
                {
                    Screen.ShowEndRaceDialog();
                    return;
                }
            }
            if (GroupRideMode && networkController is NetworkControllerGroupRide ride2)
            {
                // The group ride counts as confirmed on an explicit confirmation, or 4 s after a
                // finish packet was sent.
                if (ride2.FinishedConfirmed || (ride2.FinishPacketTimeStamp != TimeSpan.MinValue && ride2.TimeSinceFinishPacketSend(Clock.Now).TotalSeconds > 4))
                {
                    Screen.UpdateEndGroupRideDialog(true);
                }
            }
        }

        private void UpdateNetworkController()
        {
            if (networkController != null)
            {
                networkController.Update();
            }
        }
        
        private void UpdateLapButton()
        {
            TrainingScreenDesktop desktopScreen = screen as TrainingScreenDesktop;

            if (desktopScreen != null)
            {
                // Desktop only: laps can be taken only while the training runs.
                desktopScreen.LapButton.Interactable = training != null && training.IsRunning;
            }
        }
        
        private void UpdateRidersListIfNeeded()
        {
            if (needsUpdateRidersList)
            {
                Screen.ReloadRidersList(GetRidersList());
                needsUpdateRidersList = false;
            }
        }

        private bool UpdateTraining()
        {
            if (training == null)
            {
                return false;
            }

            // A long inactivity finishes and closes the ride; returning true stops the rest of
            // this frame's updates.
            if (CheckLongInactivityAndClose()) return true;

            // Reality and drafting are applied before Training.Update so the tick uses them;
            // charts and lists read the updated state afterwards.
            UpdateRealityLevel();
            UpdateDrafting();
            Training.Update();
            // Passes -1 as the leader id when there is no group ride or no leader.
            updateResolver.Update(Training.MainRider.Id, GroupRideTraining?.Leader?.Id ?? -1);
            CheckAndPerformAutoPause();

            double trainingTime = GetTrainingTime();
            Screen.SetTrainingTime(trainingTime);

            int groupRideLeaderId = GroupRide?.LeaderId ?? -1;
            AltitudeChartController.UpdateChart(Training.MainRider.Id, groupRideLeaderId);
            DetailAltitudeChartController.UpdateChart(Training.MainRider);
            NearbyRidersController.UpdateList(Training.MainRider.Id, groupRideLeaderId);
            if (StatisticsController.StatisticsDisplayed)
            {
                StatisticsController.UpdateStatistics(Training.MainRider);
            }

            UpdateSplits(trainingTime);
            return false;
        }

        private bool CheckLongInactivityAndClose()
        {
            if (movingChecker.IsLongInactive)
            {
                analytics.AutoStop(true);
                FinishTraining();
                Close();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Auto pause.
        /// </summary>
        protected override void CheckAndPerformAutoPause()
        {
            // Race trainings never auto-pause.
            if (Training.Race) return;  // Not in race mode!
            base.CheckAndPerformAutoPause();
        }

        private void UpdateRealityLevel()
        {
            // The user's reality level applies outside race mode and in reality-mode group rides;
            // other races keep the training's level.
            if (!RaceMode || GroupRide?.Mode == Sydenor.Backend.Event.GroupRideMode.Reality)
            {
                Training.RealityLevel = userManager.GetSettings().RealityLevel;
            }
        }

        private void UpdateDrafting()
        {
            Screen.DraftingIndicatorView.Active = DraftingEnabled;
            if (!DraftingEnabled) return;
                
            DraftingController draftingController = Training.MainRider.DraftingController;
            // The drafting controller updates from slope and speed only when an AR controller
            // exists; otherwise it resets, so drafting stays inactive.
            if (arController != null && DraftingEnabled)
            {
                var slope = Training.Route.GetSlope(Training.MainRider.RouteDistance);
                var speed = Training.MainRider.Speed;
                draftingController.Update(slope, speed, arController);
            }
            else
            {
                draftingController.Reset();
            }

            if (draftingController.IsDraftingActive)
            {
                Screen.DraftingIndicatorView.Show(animated: true);
                Screen.DraftingIndicatorView.SetDraftingValue(draftingController, userSettings.DraftingDisplayUnit);
            }
            else
            {
                Screen.DraftingIndicatorView.Hide(animated: true);
            }

            Screen.DraftingIndicatorView.SetDraftingValue(draftingController, userSettings.DraftingDisplayUnit);
        }

        private void UpdateSplits(double trainingTime)
        {
            if (splitsChecker == null) return;
            splitsChecker.Update(Training.MainRider.RouteDistance);
            int splitIndex = splitsChecker.CurrentSplitIndex;
            // The split view shows at a valid split when the user enables split info, and at the
            // finish split regardless. It is hidden only when split info is off.
            if (splitIndex != -1 && (userSettings.ShowSplitInfo || splitIndex == splitsChecker.FinishSplitIndex))
            {
                Screen.ShowSplitsView();
                if (SplitsController != null)
                {
                    RouteDetailSplitData split = splitsChecker.GetSplit(splitIndex);
                    List<UserSplitResultData> results = splitsChecker.GetSplitResults(splitIndex);
                    SplitsController.UpdateSplit(split, results, Training.MainRider, trainingTime, forceCreate: false, OnlineRaceMode);
                }
            }
            else if (!userSettings.ShowSplitInfo)
            {
                Screen.HideSplitsView();
            }
        }

        private void UpdateMagnetView()
        {
            // Set every frame, so the view disappears as soon as magnet mode ends.
            Screen.MagnetView.Active = UseMagnetMode;
            if (!UseMagnetMode) return;
            
            var gap = GroupRideTraining.MainRider;
            var reality = GroupRideTraining.RideReality;
            Screen.MagnetView.UpdateMainRider(reality.TimeGap, 100 - reality.RealityLevel);
            // The overlay shows only for a leader who left without finishing.
            Screen.MagnetView.ShowLeaderDisconnectedOverlay(GroupRideTraining.Leader == null && !GroupRideTraining.LeaderFinished);
            if (Screen.MagnetView is DetailMagnetView detailMagnetView)
            {
                // Other riders exclude both the leader and the main rider, who have their own
                // markers in the view.
                var groupRiders = GroupRideTraining.GroupRiders
                    .Where(r => r.UserId != GroupRideTraining.GroupRide.LeaderId && r.UserId != GroupRideTraining.MainRider.UserId)
                    .ToList();
                detailMagnetView.UpdateOtherRiders(groupRiders, reality.TimeGap, gap.RouteDistance, GroupRideTraining.Leader?.RouteDistance ?? 0);
            }
        }

        private void UpdateWarmup()
        {
            if (warmUp == null) return;

            // Once a countdown has begun, the warm-up ends so the race can start.
            if (countDown != float.MinValue)
            {
                FinishWarmUp();
                return;
            }

            warmUp.Update();
            // refresh panel values
            double power = warmUp.MainRider.GetCurrentValue(SydenorAttribute.Power);
            double hr = warmUp.MainRider.GetCurrentValue(SydenorAttribute.HeartRate);
            double time = warmUp.Time;
            Screen.SetWarmUpData(power, hr, time);
        }
        
        private void UpdateCooldown()
        {
            if (coolDown == null) return;

            coolDown.Update();
            // refresh panel values
            double power = coolDown.MainRider.GetCurrentValue(SydenorAttribute.Power);
            double hr = coolDown.MainRider.GetCurrentValue(SydenorAttribute.HeartRate);
            Screen.SetCoolDownData(power, hr, coolDown.Time);
        }
        
        private void UpdateVideoPlayerControl()
        {
            if (lastDistanceChanged != DateTime.MinValue)
            {
                // Half a second after the last pin drag, the video may follow distance again.
                if (DateTime.UtcNow.Subtract(lastDistanceChanged).TotalSeconds > 0.5)
                {
                    if (video != null)
                    {
                        video.VideoPlayerControl.AllowUpdate = true;
                    }

                    lastDistanceChanged = DateTime.MinValue;
                }
            }
        }

        private void MainRider_FinishLineCrossed(IRouteRider rider)
        {
            // Group rides end with the group dialog; races finish and show results; free rides
            // only pause at the finish line.
            if (GroupRideMode) // Group ride
            {
                FinishGroupRide();
            }
            // Online race or time trial
            else if (Training.Race)
            {
                FinishTraining();

                if (splitsChecker != null)
                {
                    // Show race results.
                    double time = GetTrainingTime();
                    // Online races force sorting of the finish results before ranking; local time
                    // trials use the order SetSplitResults gave them.
                    int position = SplitsHelper.GetSplitRank(time, splitsChecker.FinishSplitResults, forceSort: OnlineRaceMode);
                    UserSplitResultData userSplitResult = CreateUserResult(Training.MainRider, time, position);
                    Screen.ShowResultsDialog(splitsChecker.FinishSplitResults, userSplitResult);
                }

                if (CoolDownEnabled)
                {
                    StartCoolDown();
                }
                else
                {
                    ShowEndRaceDialog();
                }
            }
            else
            {
                PauseTraining();
                if (Screen.FindRiderView != null && Screen.FindRiderView.Active)
                {
                    Screen.FindRiderView.Active = false;
                }
            }
        }

        private void ShowEndRaceDialog()
        {
            // only for online race
            if (OnlineRaceMode && Training.MainRider.IsAtFinish && networkController is NetworkControllerRaceRide raceRideController &&
                !raceRideController.IsFinishStatusConfirmed)
            {
                Screen.ShowEndOnlineRaceConfirmationDialog();
            }
            else
            {
                if (OnlineRaceMode)
                {
                    Screen.ShowEndRaceDialog();
                }
                else
                {
                    Screen.ShowEndTimeTrialDialog();
                }
            }
        }

        private void UpdateCountDown()
        {
            // Nothing counts down before the training is prepared.
            if (!training.IsPrepared) return;

            if (EventMode) // MP online race
            {
                float timeToStart = (float)SecondsToStart;
                // AR idle animations lock under 45 s to the start. Above 5 s only the event
                // countdown dialog updates; at 5 s or less countDown takes the real remaining
                // time.
                if (arController != null && timeToStart < 45)
                {
                    arController.LockIdleAnimations = true;
                }

                if (timeToStart > 5)
                {
                    Screen.UpdateEventStartCountdownDialog(timeToStart);
                    return;
                }
                else
                {
                    Screen.HideOnlineRaceCountdownDialog();
                    countDown = timeToStart; // Sync for further use.
                }
            }
            else
            {
                // Also covers no countdown started, since float.MinValue is below zero; the
                // countdown pauses while another screen is on top.
                if (countDown <= 0 || !screen.IsOnTop) return;
                countDown -= Time.deltaTime;
            }

            // Show countdown if event data or normal race, otherwise event data still not received.
            if ((EventMode && networkController.DataReceived) || !EventMode)
            {
                Screen.ShowCountDown(countDown);
            }

            if (countDown <= 0)
            {
                StartTrainingInternal();
            }
        }

        private double GetTrainingTime()
        {
            if (training == null) return 0;
            // Event trainings report event time, which counts from the event start, instead of the
            // training's own time.
            return training is EventTraining et ? et.EventTime : training.Time;
        }

        private static UserSplitResultData CreateUserResult(IRider rider, double time, int position)
        {
            UserSplitResultData userSplitResult = new UserSplitResultData
            {
                UserId = rider.UserId,
                Time = TimeSpan.FromSeconds(time),
                Position = position
            };

            // The result is returned after UpdateRiderInfo fills in the rider details.
            return userSplitResult.UpdateRiderInfo(rider);
        }
    }
}
