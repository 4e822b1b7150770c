/*
 * Runs a spectator view of a route. It connects to a multiplayer server through a network
 * controller: the race-watch variant when event data is present, the plain watch variant
 * otherwise. Riders are added and removed through the controller's connection events, and each
 * frame updates them, the charts, the nearby riders list, split checking and the riders list. One
 * followed rider id is shared by the map, video, current values view and lists. It changes on
 * clicks, hotkeys, auto-follow of the leader, after the followed rider finishes, or when a fixed
 * panorama camera loses sight of them. Results for the last split fill a results table used for
 * ranking. Initialize must build splits before the network controller, which takes them as an
 * array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using MPCommon;
using Sydenor.Backend.AR;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.Analytics.GoogleAnalytic;
using Sydenor.Backend.Event;
using Sydenor.Backend.Network;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Workout;
using Sydenor.UI.Common;
using Sydenor.UI.Common.CurrentValues;
using Sydenor.UI.Training;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.RidersList;
using Sydenor.UI.Training.Splits;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Sydenor.UI.Spectator
{
    public class SpectatorScreenController : BaseRouteTrainingScreenController
    {
        /// <summary>
        /// Seconds that must pass after the last follow change before auto-follow switches back to
        /// the leader.
        /// </summary>
        private const double AutoFollowLeaderInterval = 30;
        /// <summary>
        /// Seconds a finished followed rider stays followed before switching to the leader.
        /// Initialize also uses it as a race-time threshold for requesting finish results.
        /// </summary>
        private const double FollowFinishedRiderInterval = 10;
        
        private SpectatorScreenBase Screen => screen as SpectatorScreenBase;
        private GoogleAnalytics googleAnalytics;
        
        private List<RouteDetailSplitData> splits;
        private SplitsChecker splitsChecker;
        
        /// <summary>
        /// Keyed by the locally generated rider id from GenerateRiderId, not by user id.
        /// </summary>
        private Dictionary<int, IRouteRider> riders = new Dictionary<int, IRouteRider>();
        /// <summary>
        /// Keyed by user id and filled only from results of the last split. The first result
        /// received for a user is kept.
        /// </summary>
        private Dictionary<int, UserSplitResultData> results = new Dictionary<int, UserSplitResultData>();
        
        /// <summary>
        /// User ids that crossed the finish line but whose final result has not arrived yet.
        /// Ranking counts them ahead of every rider still racing.
        /// </summary>
        private List<int> finishedRidersUserIdsWithPendingResults = new List<int>();

        /// <summary>
        /// -1 means no rider is followed.
        /// </summary>
        private int followedRiderId = -1;
        /// <summary>
        /// Zero means no recent follow change is counted, which lets CheckFollowLeader switch to
        /// the leader at once.
        /// </summary>
        private TimeSpan followedRiderChangedTimestamp = TimeSpan.Zero;
        /// <summary>
        /// Stays Zero until the followed rider reaches the finish. UpdateViews records the moment
        /// once.
        /// </summary>
        private TimeSpan followedRiderFinishedTimestamp = TimeSpan.Zero;

        /// <summary>
        /// Counts from the last CheckRidersListDataReload call, compared on the next call to detect
        /// changes.
        /// </summary>
        private int ridersListResultsCount = 0;
        private int ridersListDisplayedRidersCount = 0;
        private bool ridersListForceReloadRidersData;

        /// <summary>
        /// Set by rider and split callbacks and consumed in Update, so the list reloads at most
        /// once per frame.
        /// </summary>
        private bool needsUpdateRidersList = false;

        public DetailAltitudeChartController DetailAltitudeChartController { get; set; }
        public CurrentValuesViewController CurrentValuesViewController { get; set; }
        public NearbyRidersController NearbyRidersController { get; set; }
        public TrainingAltitudeChartController AltitudeChartController { get; set; }

        private EventData EventData => settings?.EventData;

        private GroupRideData GroupRide => EventData as GroupRideData;

        private bool showDetailAltitudeChart = false;
        private bool ShowDetailAltitudeChart
        {
            get
            {
                return showDetailAltitudeChart;
            }
            set
            {
                // Layout is marked dirty only on an actual change, because this setter runs every
                // frame from UpdateViews.
                if (value == showDetailAltitudeChart)
                    return;

                showDetailAltitudeChart = value;
                screen.NeedsLayoutChildren = true;
            }
        }
        
        public bool ExternalRace => EventData.IsExternal();
        
        public bool FollowLeader
        {
            // False outside events and for group rides, whatever the saved setting is. Setting it
            // saves the value through the user manager.
            get => EventData != null && GroupRide == null && userSettings.FollowLeader;
            set
            {
                if (userSettings.FollowLeader == value)
                    return;

                if (value)
                {
                    // Clearing the timestamp makes the next CheckFollowLeader jump to the leader
                    // without waiting the auto-follow interval.
                    followedRiderChangedTimestamp = TimeSpan.Zero;
                }

                userSettings.FollowLeader = value;
                userManager.Save(s => s.FollowLeader = value);
            }
        }

        public bool IsOnlineRace => EventData != null;
        
        /// <summary>
        /// Null when no rider is followed, the id is unknown, or the rider is not a NetRider.
        /// </summary>
        private NetRider FollowedRider => riders.TryGetValue(followedRiderId, out IRouteRider rider) ? rider as NetRider : null;

        private double OnlineRaceTime
        {
            get
            {
                // NaN outside events. It is negative before the start, which drives the countdown
                // and the zoomed-out map.
                if (!IsOnlineRace)
                    return double.NaN;
                return eventManager.GetServerTimeSince(EventData.StartTimeUtc);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            
            googleAnalytics = IoC.Get<GoogleAnalytics>();
            SetCrashHandlerScreenName("spectator");
        }

        protected override void Start()
        {
            base.Start();
            
            // Clicks on altitude chart pins and nearby rider views all go through FollowRider, so
            // every manual selection resets the auto-follow timer.
            Screen.ChangeViewButton.OnClick.AddListener(() => { analytics.ViewChangeClick(); });
            
            AltitudeChartController.SetData(RouteData, userManager.GetUser().UnitSystem, EventData != null);
            AltitudeChartController.RiderPinClickedAction = FollowRider;
            AltitudeChartController.SetUpdateResolver(updateResolver);
            
            DetailAltitudeChartController.SetData(RouteData, userManager.GetUser().UnitSystem, false);
            DetailAltitudeChartController.RiderPinClickedAction = FollowRider;

            NearbyRidersController.RiderViewClickedAction = FollowRider;
            NearbyRidersController.SetUpdateResolver(updateResolver);

            ViewMode = TrainingViewMode.Map;
        }

        public override void Initialize(TrainingScreenSettings settings)
        {
            // The route and server info are required. Splits must exist before
            // InitNetworkController, which passes them to the race-watch controller.
            base.Initialize(settings);
            if (settings.Route == null)
                throw new ArgumentNullException(nameof(settings.Route));

            if (settings.MultiplayerServerInfo == null)
                throw new ArgumentNullException(nameof(settings.MultiplayerServerInfo));

            InitSplits();
            InitNetworkController(settings.MultiplayerServerInfo);
            
            Screen.TrainingTimeView.Active = EventData != null;
            Screen.RidersView.FollowLeaderSwitchEnabled = EventData != null && GroupRide == null;
            Screen.RidersView.FollowLeaderSwitch.IsOn = FollowLeader;

            Screen.ChangeViewButton.Active = RouteData.RouteInfo.HasVideo;

            NearbyRidersController.OnlineRaceMode = EventData != null;
            (Screen.RidersView.RidersListView.DataSource as RidersListDataSource).OnlineRace = EventData != null;
            
            Screen.CreateCurrentValuesView();
            // The no-rider dialog check is delayed two seconds so riders have time to connect
            // first.
            Invoke(nameof(CheckRidersCount), 2);

            // When the race has run longer than the finished-rider interval, results for the final
            // split are requested at once so finishers already in it can show up.
            if (networkController is NetworkControllerRaceWatch && OnlineRaceTime > FollowFinishedRiderInterval)
            {
                RequestSplitResults(splits.Count - 1);
            }
        }

        /// <summary>
        /// An unknown id such as -1 clears following. Timestamps reset only when the id differs
        /// from the current one, so re-following the same rider keeps its finish time.
        /// </summary>
        public void FollowRider(int riderId)
        {
            if (riderId != followedRiderId)
            {
                followedRiderChangedTimestamp = Clock.Now;
                followedRiderFinishedTimestamp = TimeSpan.Zero;
            }

            if (riders.TryGetValue(riderId, out IRouteRider rider))
            {
                followedRiderId = riderId;
                map.FollowedRider = rider;
                
                if (video != null)
                {
                    video.Rider = rider;

                    // Unless the camera is fixed on a split or panorama, the video jumps to the
                    // new rider's position before resuming.
                    if (!video.VideoPlayerControl.IsTimeFixed)
                    {
                        float frame = GetFrameForSkip(rider);
                        video.VideoPlayer.Seek((long)frame);
                    }
                    
                    video.VideoPlayer.Resume();
                }

                Screen.ShowFollowedRiderInfoView(rider);
            }
            else
            {
                followedRiderId = -1;
                map.FollowedRider = null;
                
                if (video != null)
                {   
                    video.Rider = null;
                    video.VideoPlayer.Pause();
                }
                
                DetailAltitudeChartController.HideFollowedRiderPin();
                Screen.HideFollowedRiderInfoView();
            }

            // In the unknown-id branch the rider is null, so the current values view is cleared.
            CurrentValuesViewController.Rider = (NetRider)rider;
            
            NearbyRidersController.FollowedRiderChanged();

            Screen.RidersView.RidersListView.FollowedRiderId = followedRiderId;

            if (Screen.SplitsView != null && Screen.SplitsView.Active)
            {
                // The splits view highlights by user id, so -1 is passed when no NetRider is
                // followed.
                int? userId = FollowedRider?.UserId;
                Screen.SplitsView.FollowedRiderUserId = userId ?? -1;
                Screen.SplitsView.ResultsListView.ReloadData();
            }
        }
        
        protected override bool AnimateViewModeChange()
        {
            // The view mode change is animated only while a rider is followed.
            return map.FollowedRider != null;
        }
        
        protected override void ChangeViewMode(TrainingViewMode mode)
        {
            base.ChangeViewMode(mode);
            Screen.UpdateChangeViewButton(mode);
        }

        public override void Close()
        {
            base.Close();
                
            // Panorama use is logged only when an AR controller exists and reports a passed
            // panorama.
            if (arController != null && arController.PassedPanorama)
            {
                googleAnalytics.LogPanoramaUsed(RouteData.Id, userManager.GetSettings().AllowPanorama, GaPanoramaUsedEventBuilder.GaPanoramaUseMode.Spectator);
            }

            // Handlers are detached and the controller is dropped, so later Update calls skip
            // network polling through the null-conditional.
            if (networkController != null)
            {
                networkController.EndClient();
                networkController.RiderConnected -= NetworkController_RiderConnected;
                networkController.RiderDisconnected -= NetworkController_RiderDisconnected;
                networkController.ClientConnectionStateChanged -= NetworkController_ConnectionStateChanged;
                networkController = null;
            }
            
            analytics.Send();
        }

        protected override void Update()
        {
            base.Update();
            networkController?.Update();
            
            // Riders are updated before the resolver and views so every reading below uses this
            // frame's positions.
            foreach (var rider in riders.Values)
            {
                rider.Update();
            }

            // The group ride stores its leader as a user id. It is mapped to a rider id through
            // the resolver, or -1 when there is no group ride or the leader is not connected.
            int leaderId = GroupRide?.LeaderId ?? -1;
            IRouteRider leader = updateResolver.GetRiderWithUserId(leaderId);
            int leaderRiderId = leader?.Id ?? -1;
                
            updateResolver.Update(followedRiderId, leaderRiderId);

            // A camera time fixed for a split is released once the splits view is closed.
            if (!Screen.SplitsView.Active && video != null && video.VideoPlayerControl.IsTimeFixed)
            {
                video.VideoPlayerControl.UnFixTime();
            }

            UpdateViews();
            CheckFollowLeader();
            
            if (EventData != null)
            {
                double leaderFinishedTime = GetLeaderFinishTime();
                // Before any finish result this shows race time with no gap. Afterwards it shows
                // the leader's finish time and the elapsed time since. Example: race time 3700 s,
                // leader finished in 3600 s, shows 3600 and a gap of 100.
                Screen.SetTrainingTime(double.IsNaN(leaderFinishedTime) ? OnlineRaceTime : leaderFinishedTime,
                    double.IsNaN(leaderFinishedTime) ? double.MinValue : OnlineRaceTime - leaderFinishedTime);
                // The countdown is the negated race time, so 60 seconds before the start it shows
                // 60.
                Screen.UpdateCountdownLabel(-OnlineRaceTime);
                map.ZoomOutMode = OnlineRaceTime < 0;

                // Holds from 45 seconds before the start onward, because the negated time stays
                // below 45 after the start too.
                if (arController != null && -OnlineRaceTime < 45)
                {
                    arController.LockIdleAnimations = true;
                }
            }

            UpdateHotkeys();
            CheckFixedCameraFollowRiderChange();

            // Reloads a list flagged by connect, disconnect or split callbacks.
            if (needsUpdateRidersList)
            {
                Screen.RidersView.ReloadRidersList(GetRidersList());
                needsUpdateRidersList = false;
            }
        }

        private void UpdateViews()
        {
            // Visibility follows user settings every frame, so changes made elsewhere take effect
            // without events.
            ShowDetailAltitudeChart = userSettings.ShowAltitudeDetail;
            NearbyRidersController.SetVisibility(userSettings.ShowNearbyRiders);
            DetailAltitudeChartController.SetVisibility(ShowDetailAltitudeChart);

            if (FollowedRider == null)
                return;

            // Records the finish moment once. CheckFollowLeader uses it to move on after the
            // finished-rider interval.
            if (followedRiderFinishedTimestamp == TimeSpan.Zero && FollowedRider.IsAtFinish)
            {
                log.Info("Followed rider finished");
                followedRiderFinishedTimestamp = Clock.Now;
            }
            
            int followedRiderId = FollowedRider?.Id ?? -1;
            int leaderRiderId = GroupRide?.LeaderId ?? -1;
            
            AltitudeChartController.UpdateChart(followedRiderId, leaderRiderId);
            DetailAltitudeChartController.UpdateChart(FollowedRider);
            NearbyRidersController.UpdateList(followedRiderId, leaderRiderId);
            
            // The splits checker advances only with the followed rider's distance. The menu reads
            // its last passed split from that.
            splitsChecker?.Update(FollowedRider.RouteDistance);
        }

        private void UpdateHotkeys()
        {
            // All hotkeys are disabled while the riders view is shown.
            if (Screen.RidersView.Active)
                return;
            
            if (Input.GetKeyDown(KeyCode.M))
            {
                ViewMode = ViewMode == TrainingViewMode.Map ? TrainingViewMode.Video : TrainingViewMode.Map;
            }

            // Keys 1 to 9 map to index 0 to 8. With Alt, they follow the i-th rider still racing,
            // furthest first, so Alt+1 is the race leader. Without Alt, they open the splits view
            // at split i.
            for (int i = 0; i < 9; i++)
            {
                if (Input.GetKeyDown((KeyCode) ((int) KeyCode.Alpha1 + i)))
                {
                    if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                    {
                        var rider = riders.Values
                            .Where(x => !x.IsAtFinish)
                            .OrderByDescending(x => x.RouteDistance)
                            .ToArray();

                        // Returning here also skips the remaining hotkeys for this frame.
                        if (rider.Length <= i)
                            return;
                        
                        FollowRider(rider[i].Id);
                    }
                    else if (splits != null && i < splits.Count)
                    {
                        if (!Screen.SplitsView.Active)
                            Screen.ToggleSplitsView();
                        // splitsChecker is set together with splits in InitSplits, so it is
                        // non-null whenever splits is.
                        Dictionary<RouteDetailSplitData, RouteSplitResultData> data = splitsChecker.GetAllSplitsResults();
                        Screen.SplitsView.SetSplitData(data, i, riders.Values.ToList(), FollowedRider?.UserId ?? -1);
                    }
                    
                }
            }

            if (Input.GetKeyDown(KeyCode.R))
            {
                Screen.ToggleRidersList();
            }

            if (Input.GetKeyDown(KeyCode.PageDown) && Screen.SplitsView.Active)
            {
                Screen.SplitsView.ShowLast();
            }
            
            if (Input.GetKeyDown(KeyCode.PageUp) && Screen.SplitsView.Active)
            {
                Screen.SplitsView.ShowFirst();
            }

            if (GroupRide != null && Input.GetKeyDown(KeyCode.L))
            {
                // SingleOrDefault throws if more than one rider shares the leader's user id.
                IRouteRider leader = riders.Values.SingleOrDefault(r => r.UserId == GroupRide.LeaderId);
                if (leader == null)
                    return;

                FollowRider(leader.Id);
            }
        }

        /// <summary>
        /// When the video is fixed on a panorama and the followed rider is outside its visible
        /// frame window, this follows the racing rider closest to the window's rear edge. Example:
        /// frame 1000, rear 50, front 100 gives a window of 950 to 1100. A rider at 1200 is
        /// outside, so the rider nearest frame 950 is chosen.
        /// </summary>
        private void CheckFixedCameraFollowRiderChange()
        {
            if (video == null || !video.Prepared)
                return;

            if (!video.VideoPlayerControl.IsTimeFixed)
                return;
            
            if (arController == null || arController.SelectedPanorama == null)
                return;
            
            if (FollowedRider == null)
                return;

            float followedRiderFrame = video.VideoPlayerControl.VideoSyncSource.GetVideoFrameAtDistance((float) FollowedRider.LapDistance);
            float otherLapFollowedRiderFrame = followedRiderFrame;
            // On multi-lap routes the frame is also tested one video length later, since lap
            // distance maps into a single pass of the video.
            if (IsMultiLap)
            {
                otherLapFollowedRiderFrame = followedRiderFrame + video.VideoPlayerControl.VideoSyncSource.LastVideoFrame;
            }
            
            float maxFrame = arController.SelectedPanorama.Frame + arController.SelectedPanorama.VisibilityFramesFront;
            float minFrame = arController.SelectedPanorama.Frame - arController.SelectedPanorama.VisibilityFramesRear;

            if (followedRiderFrame > maxFrame || followedRiderFrame < minFrame)
            {
                if (otherLapFollowedRiderFrame > maxFrame || otherLapFollowedRiderFrame < minFrame)
                {
                    float minDist = float.MaxValue;
                    IRouteRider nearestFollowedRider = FollowedRider;
                    float camFrame = arController.SelectedPanorama.Frame - arController.SelectedPanorama.VisibilityFramesRear;

                    foreach (IRouteRider rider in riders.Values)
                    {
                        if (!rider.IsAtFinish)
                        {
                            float riderFrame = video.VideoPlayerControl.VideoSyncSource.GetVideoFrameAtDistance((float) rider.LapDistance);
                            float delta = Math.Abs(camFrame - riderFrame);
                            // The lap-shifted frame is only tried when the unshifted one does not
                            // beat the current best.
                            if (delta < minDist)
                            {
                                minDist = delta;
                                nearestFollowedRider = rider;
                            }
                            else if (IsMultiLap)
                            {
                                riderFrame += video.VideoPlayerControl.VideoSyncSource.LastVideoFrame;
                                delta = Math.Abs(camFrame - riderFrame);
                                if (delta < minDist)
                                {
                                    minDist = delta;
                                    nearestFollowedRider = rider;
                                }
                            }
                        }
                    }

                    // The search starts from the current rider, so nothing changes when no racing
                    // rider is found.
                    if (!ReferenceEquals(nearestFollowedRider, FollowedRider) && nearestFollowedRider != null)
                    {
                        FollowRider(nearestFollowedRider.Id);
                    }
                }
            }
        }

        private List<RiderWrapper> GetRidersResultsToDisplay()
        {
            // Finished riders are sorted by ascending finish time, fastest first, and converted
            // using the full route length.
            return results.Select(x => x.Value.ConvertToWrapperClass(RouteData.RouteInfo.Length)).OrderBy(r => r.FinishTime).ToList();
        }

        private List<RiderWrapper> GetRidersToDisplay()
        {
            // Riders still racing only, sorted furthest along first.
            return riders.Select(x => x.Value)
                .Where(r => !r.IsAtFinish)
                .Select(x => x.ConvertToWrapperClass())
                .OrderByDescending(r => r.RouteDistance)
                .ToList();
        }
        
        public List<RiderWrapper> GetRidersList()
        {
            // Finished results come first, then riders still racing, matching the order used for
            // ranking.
            var riders = GetRidersResultsToDisplay();
            riders.AddRange(GetRidersToDisplay());
            
            string searchText = Screen.RidersView.SearchInputField.Text;
            if (!string.IsNullOrEmpty(searchText))
            {
                // Search is a case-insensitive substring match on NameLong. Riders without a long
                // name are dropped while searching.
                riders = riders.Where(r => r.NameLong?.ToLower().Contains(searchText.ToLower()) ?? false).ToList();
            }

            return riders;
        }

        public int GetRiderRank(int riderId, int userId, GenderFilter genderFilter)
        {
            var results = GetRidersResultsToDisplay();
            var riders = GetRidersToDisplay();
            // Both lists are filtered before ranking. Any other filter value ranks everyone.
            switch (genderFilter)
            {
                case GenderFilter.Men:
                    results = results.Where(r => r.Gender == UserGender.Male).ToList();
                    riders = riders.Where(r => r.Gender == UserGender.Male).ToList();
                    break;
                case GenderFilter.Women:
                    results = results.Where(r => r.Gender == UserGender.Female).ToList();
                    riders = riders.Where(r => r.Gender == UserGender.Female).ToList();
                    break;
            }

            return GetRiderRank(riderId, userId, results, riders);
        }

        private int GetResultRank(int userId, List<RiderWrapper> results)
        {
            // Returns a 1-based position, or 0 when the user has no result.
            for (int i = 0; i < results.Count; i++)
            {
                if (results[i].UserId == userId)
                    return i + 1;
            }

            return 0;
        }
        
        /// <summary>
        /// Rank is 1, plus racing riders strictly further along, plus all results, plus finishers
        /// still waiting for results. Example: 3 results, 1 pending, 2 riders ahead gives 1+2+3+1 =
        /// 7. Riders at equal distance share a rank. Returns 0 when the rider is not in the list.
        /// </summary>
        private int GetRiderRank(int riderId, List<RiderWrapper> riders, int resultsCount)
        {
            int rank = 1;
            
            
            var rider = riders.SingleOrDefault(r => r.RiderId == riderId);
            if (rider == null)
                return 0;

            foreach (var r in riders)
            {
                if (r.RouteDistance > rider.RouteDistance)
                    rank++;
            }

            return rank + resultsCount + finishedRidersUserIdsWithPendingResults.Count;
        }
        
        private int GetRiderRank(int riderId, int userId, List<RiderWrapper> results, List<RiderWrapper> riders)
        {
            // A negative rider id means no live rider, so the rank comes from the results by user
            // id.
            if (riderId < 0)
            {
                return GetResultRank(userId, results);
            }

            return GetRiderRank(riderId, riders, results.Count);
        } 

        public int GetRiderRank(int riderId, int userId)
        {
            var results = GetRidersResultsToDisplay();
            var riders = GetRidersToDisplay();
            
            return GetRiderRank(riderId, userId, results, riders);
        }

        /// <summary>
        /// Reloads when forced or when either count changed since the last call, then stores the
        /// new counts. It returns whether a reload happened. A change in membership that keeps both
        /// counts equal does not trigger a reload.
        /// </summary>
        public bool CheckRidersListDataReload(bool forceReload = false)
        {
            ridersListForceReloadRidersData = forceReload;
            
            var results = GetRidersResultsToDisplay();
            var riders = GetRidersToDisplay();

            if (ridersListResultsCount != results.Count)
                ridersListForceReloadRidersData = true;
            
            if (ridersListDisplayedRidersCount != riders.Count)
                ridersListForceReloadRidersData = true;
            
            ridersListResultsCount = results.Count;
            ridersListDisplayedRidersCount = riders.Count;

            if (ridersListForceReloadRidersData)
            {
                Screen.RidersView.ReloadRidersList(GetRidersList());
                return true;
            }

            return false;
        }
        
        public override void ShowMenu()
        {
            SpectatorMenuScreen menu = UIRect.Create<SpectatorMenuScreen>();
            menu.RidersButton.IsOn = Screen.RidersView != null && Screen.RidersView.Active;

            // The splits button is offered only for events that are not group rides, the same case
            // in which InitSplits builds splits.
            if (EventData != null && GroupRide == null)
            {
                menu.CreateSplitsButton();
                
                menu.SplitsButton.IsOn = Screen.SplitsView != null && Screen.SplitsView.Active;
                menu.SplitsButtonClicked = () =>
                {
                    menu.Close();
                    Screen.ToggleSplitsView();

                    // The starting split index is clamped to at least 0.
                    Screen.SplitsView.SetSplitData(splitsChecker.GetAllSplitsResults(),
                        Math.Max(splitsChecker.GetLastPassedSplitIndex(), 0),
                        riders.Values.ToList(),
                        FollowedRider?.UserId ?? -1);
                };
            }
            
            menu.VideoButton.Active = RouteData.RouteInfo.HasVideo;
            menu.VideoButtonClicked = () =>
            {
                menu.Close();
                ViewMode = TrainingViewMode.Video;
            };
            
            menu.MapButton.Active = RouteData.RouteInfo.HasVideo;
            menu.MapButtonClicked = () =>
            {
                menu.Close();
                ViewMode = TrainingViewMode.Map;
            };
            
            menu.RidersButtonClicked = () =>
            {
                menu.Close();
                Screen.ToggleRidersList();
            };

            // Ending the watch closes this controller, which ends the network client.
            menu.EndWatchButtonClicked = Close;
            
            ScreensController.Push(menu);
        }
        
        public void SearchRiders(string s)
        {
            // Rebuilds the list from the current text of the search field.
            Screen.RidersView.ReloadRidersList(GetRidersList());
        }

        public void FixCameraOnSplit(int splitIndex)
        {
            if (video != null)
            {
                // The camera is fixed 15 distance units before the split, clamped at 0. Example: a
                // split at 2000 fixes at 1985, and one at 10 fixes at 0.
                video.VideoPlayerControl.FixTimeByDistance(Math.Max(0f, (float)splits[splitIndex].Distance - 15f));
            }
        }

        public void RequestSplitResults(int splitIndex)
        {
            // Only the race-watch controller can request results. Otherwise this does nothing. The
            // index is narrowed to short.
            if (networkController is NetworkControllerRaceWatch ncrw)
            {
                ncrw.RequestSplitResults((short) splitIndex);
            }
        }
        
        /// <summary>
        /// Each new rider gets a local id unique among current keys, hooks the finish event, and
        /// gets multi-lap setup when needed.
        /// </summary>
        private void NetworkController_RiderConnected(NetRider rider)
        {
            rider.FinishLineCrossed += Rider_FinishLineCrossed;
            rider.Id = GenerateRiderId();
            if (IsMultiLap)  
                rider.SetMultiLap(EventData.Laps, RouteData.RouteInfo.LapLength);
            riders.Add(rider.Id, rider);
            updateResolver.AddRider(rider);
            
            // The first rider to connect is followed automatically, and the timestamp is cleared
            // so auto-follow of the leader is not delayed.
            if (riders.Count == 1)
            {
                FollowRider(rider.Id);
                followedRiderChangedTimestamp = TimeSpan.Zero;
            }

            CheckRidersCount();

            needsUpdateRidersList = true;
        }
        
        private void Rider_FinishLineCrossed(IRouteRider rider)
        {
            // Guards against duplicates when a finish is reported more than once.
            if (!finishedRidersUserIdsWithPendingResults.Contains(rider.UserId))
                finishedRidersUserIdsWithPendingResults.Add(rider.UserId);
        }
        
        private void NetworkController_RiderDisconnected(NetRider rider)
        {
            // The rider is removed before searching for a replacement, so it cannot pick itself.
            rider.FinishLineCrossed -= Rider_FinishLineCrossed;
            riders.Remove(rider.Id);
            updateResolver.RemoveRider(rider.Id);
            if (followedRiderId == rider.Id)
            {
                // Prefers the nearest racing rider ahead, then behind. With neither, -1 clears
                // following.
                IRouteRider nearestRider = GetNearestRiderAhead(rider.RouteDistance) ?? GetNearestRiderBehind(rider.RouteDistance);
                FollowRider(nearestRider?.Id ?? -1);
            }
            
            CheckRidersCount();

            needsUpdateRidersList = true;
        }
        
        /// <summary>
        /// Updates the splits checker and any open splits view. Only the last split, the finish,
        /// moves riders from pending into results.
        /// </summary>
        private void SpectatorScreenController_SplitDataChanged(int splitIndex, List<UserSplitResultData> splitResults)
        {
            if (splitsChecker != null)
            {
                splitsChecker.SetSplitResults(splitIndex, splitResults);
            
                if (Screen.SplitsView != null && Screen.SplitsView.Active)
                {
                    Screen.SplitsView.UpdateSplitData(splitsChecker.GetSplit(splitIndex), splitResults);
                }
            }

            // splits is non-null here, because this handler is attached only to the race-watch
            // controller, which is created when EventData exists, and that is also when InitSplits
            // fills splits.
            if (splitIndex != splits.Count - 1)
                return;
            
            foreach (var split in splitResults)
            {
                if (finishedRidersUserIdsWithPendingResults.Contains(split.UserId))
                    finishedRidersUserIdsWithPendingResults.Remove(split.UserId);

                // An existing result for a user is never overwritten.
                if (!results.ContainsKey(split.UserId))
                    results.Add(split.UserId, split);
            }

            needsUpdateRidersList = true;
        }

        protected override void InitAnalytics()
        {
            // Analytics are tagged by screen name and by whether this is a race.
            analytics = new TrainingScreenAnalytics("SpectatorScreen");
            analytics.Race(EventData != null);
        }
        
        /// <summary>
        /// No training setup is done for the spectator view.
        /// </summary>
        protected override void InitTraining()
        {
            
        }
        
        protected override void InitVideo()
        {
            base.InitVideo();

            if (video != null)
            {
                // The video stays paused until FollowRider resumes it for a followed rider.
                video.VideoPlayer.Pause();
                video.UnityCamera.enabled = false;
            }
        }
        
        protected override void InitMap()
        {
            base.InitMap();
            
            if (map != null)
            {
                if (IsOnlineRace)
                {
                    // The map stays zoomed out until the race start. Update keeps this in sync
                    // afterwards.
                    map.ZoomOutMode = OnlineRaceTime < 0;
                }
                else
                {
                    map.ZoomOutMode = false;
                }
            }
        }

        private void InitNetworkController(MultiplayerServerInfo serverInfo)
        {
            var connectionString = serverInfo.ConnectionString;
            // The header is the platform followed by "//" and the application version.
            var appVersionHeader = "" + Backend.Platform.PlatformMethods.GetPlatform() + "//" + Application.version;

            // Races use the race-watch controller with event data and splits. Other sessions watch
            // the route by id.
            if (EventData != null)
            {
                networkController = new NetworkControllerRaceWatch(trajectory, EventData, SelectedSportProfile, splits.ToArray(), connectionString, appVersionHeader);
                (networkController as NetworkControllerRaceWatch).SplitDataChanged += SpectatorScreenController_SplitDataChanged;
            }
            else
            {
                networkController = new NetworkControllerWatch(trajectory, RouteData.Id, SelectedSportProfile, connectionString, appVersionHeader);
            }
            
            networkController.RiderConnected += NetworkController_RiderConnected;
            networkController.RiderDisconnected += NetworkController_RiderDisconnected;
            networkController.ClientConnectionStateChanged += NetworkController_ConnectionStateChanged;
        }

        private void InitSplits()
        {
            // Splits exist only for events. Otherwise splits and splitsChecker stay null.
            if (EventData == null)
                return;

            splits = RouteUtils.InitSplitsFromRoute(RouteData);
            splitsChecker = new SplitsChecker(splits, null, 0);
        }
        
        /// <summary>
        /// With AR, the seek point sits the camera follow distance behind the rider. Without AR, it
        /// is the rider's own lap position. Both are clamped at 0. Example: lap distance 5 with
        /// follow distance 8 seeks to frame at 0.
        /// </summary>
        private float GetFrameForSkip(IRouteRider rider)
        {
            if (arController != null)
            {
                var pointDistance = Sydenor.UI.AR.TrainingARController.GetCameraFollowDistance(arController.RiderCameraDistance);
                float riderDistance = (float)rider.LapDistance - pointDistance;
                float distance = Mathf.Max(0, riderDistance);
                return video.VideoPlayerControl.VideoSyncSource.GetVideoFrameAtDistance(distance);
            }
            else
            {
                var pointDistance = 0.0f;
                float riderDistance = (float)rider.LapDistance - pointDistance;
                float distance = Mathf.Max(0, riderDistance);
                return video.VideoPlayerControl.VideoSyncSource.GetVideoFrameAtDistance(distance); 
            }
        }

        private int GenerateRiderId()
        {
            // Ids are generated against the current keys, so reuse after a disconnect is possible
            // but never collides with live riders.
            return IdGenerator.GenerateId(riders.Keys);
        }

        /// <summary>
        /// Returns the racing rider furthest along, or null when none race. On equal distance, the
        /// first one enumerated wins because the comparison is strict.
        /// </summary>
        private IRouteRider GetLeader()
        {
            int leaderId = -1;
            double maxDist = double.MinValue;
            
            foreach (var rider in riders.Values)
            {
                if (!rider.IsAtFinish && rider.RouteDistance > maxDist)
                {
                    leaderId = rider.Id;
                    maxDist = rider.RouteDistance;
                }
            }

            if (leaderId == -1)
                return null;
            
            return riders[leaderId];
        }

        private IRouteRider GetNearestRiderAhead(double distance)
        {
            int nearestRiderId = -1;
            double minDist = double.MaxValue;
            
            foreach (var rider in riders.Values)
            {
                // Only strictly positive gaps count, so riders level with the distance are
                // skipped. Finished riders are excluded.
                double delta = rider.RouteDistance - distance;
                if (!rider.IsAtFinish && delta > 0 && delta < minDist)
                {
                    nearestRiderId = rider.Id;
                    minDist = delta;
                }
            }

            if (nearestRiderId == -1)
                return null;
            return riders[nearestRiderId];
        }
        
        private IRouteRider GetNearestRiderBehind(double distance)
        {
            int nearestRiderId = -1;
            double minDist = double.MaxValue;
            
            foreach (var rider in riders.Values)
            {
                // Mirror of GetNearestRiderAhead: the rider must be strictly behind and still
                // racing.
                double delta = distance - rider.RouteDistance;
                if (!rider.IsAtFinish && delta > 0 && delta < minDist)
                {
                    nearestRiderId = rider.Id;
                    minDist = delta;
                }
            }

            if (nearestRiderId == -1)
                return null;
            return riders[nearestRiderId];
        }
        
        private double GetLeaderFinishTime()
        {
            double leaderTime = double.MaxValue;
            
            // The leader's time is the smallest result time in seconds. NaN signals that there are
            // no results yet.
            foreach (var rider in results.Values)
            {
                if (rider.Time.TotalSeconds < leaderTime)
                    leaderTime = rider.Time.TotalSeconds;
            }

            if (leaderTime == double.MaxValue)
                return double.NaN;

            return leaderTime;
        }
        
        private void CheckRidersCount()
        {
            // Called on connect, on disconnect, and once two seconds after Initialize.
            if (riders.Count == 0)
            {
                Screen.ShowNoRiderDialog();
            }
            else
            {
                Screen.HideNoRiderDialog();
            }
        }

        /// <summary>
        /// Does nothing without a racing leader or when already following them. A finished followed
        /// rider hands over to the leader after the finished-rider interval, even with FollowLeader
        /// off. Otherwise, with FollowLeader on, it switches when no change is recorded or the last
        /// one is older than the auto-follow interval. Example: a click at 100 s follows the leader
        /// again after 130 s.
        /// </summary>
        private void CheckFollowLeader()
        {
            IRouteRider leader = GetLeader();
            if (leader == null)
                return;

            if (followedRiderId == leader.Id)
                return;

            if (followedRiderFinishedTimestamp != TimeSpan.Zero)
            {
                if (Clock.SecondsSince(followedRiderFinishedTimestamp) > FollowFinishedRiderInterval)
                {
                    FollowRider(leader.Id);
                }

                return;
            }
            
            if (!FollowLeader)
                return;

            if (followedRiderChangedTimestamp == TimeSpan.Zero || Clock.SecondsSince(followedRiderChangedTimestamp) > AutoFollowLeaderInterval)
            {
                FollowRider(leader.Id);
            }
        }
        
        /// <summary>
        /// These overrides are left empty because a spectator has no own movement or activity to
        /// record.
        /// </summary>
        protected override void InitMovingChekcer() { }

        protected override void OnMovingChanged(bool moving) { }
        
        protected override void CreateActivityAndShowDetailScreen() { }
    }
}
