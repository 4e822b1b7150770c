/*
 * Runs a route-based training screen on top of the shared training controller. It sets up video,
 * AR and a scene route map, and switches between map and video views by animating the map's
 * zoom-to-video state each frame. It reacts to multiplayer connection states with dialogs or flash
 * messages, and handles app updates. The ViewMode setter, ChangeViewMode and the per-frame Update
 * work as one unit. The setter starts a change, ChangeViewMode picks cameras and builds an
 * animation, and Update advances that animation and then fixes up the panorama culling.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Event;
using Sydenor.Backend.Network;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Updater;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using Sydenor.UI.Map;
using Sydenor.UI.Menu;
using Sydenor.UI.Training.Menu;
using Sydenor.UI.Update;
using Sydenor.Utils;
using PeldaRia;
using PeldaRia.AR;
using PeldaRia.Trajectories;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using PeldaRia.UI.FlashMessage;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.UI.Training
{
    public abstract class BaseRouteTrainingScreenController : BaseTrainingScreenController
    {
        /// <summary>
        /// Time in seconds for a full zoom between map (0) and video (1). Shorter zooms get a
        /// proportional share of it.
        /// </summary>
        protected const float ChangeViewModeAnimationDuration = 0.6f;

        protected EventManager eventManager;
        protected NetworkControllerWatch networkController;
        protected RouteMapController map;

        private Updater updater;

        protected TrainingViewMode viewMode;
        protected FloatAnimation changeViewModeAnimation;
        protected TimeSpan viewModeTimestamp;
        /// <summary>
        /// Set once the view is switched to Video. After that, UpdateViewMode stops switching to
        /// video by itself.
        /// </summary>
        protected bool viewModeChanged;

        /// <summary>
        /// False when there is no event data, so the multi-lap setup in InitVideo and InitAR only
        /// runs for events that declare IsMultiLap.
        /// </summary>
        protected bool IsMultiLap => settings.EventData?.IsMultiLap ?? false;
        public bool EventMode => settings.EventData != null || settings.GroupRide != null;

        /// <summary>
        /// Setting the current value again does nothing. Switching to Map leaves viewModeChanged as
        /// it was.
        /// </summary>
        public TrainingViewMode ViewMode
        {
            get => viewMode;
            set
            {
                if (value != viewMode)
                {
                    viewMode = value;
                    if (viewMode == TrainingViewMode.Video)
                        viewModeChanged = true;
                    
                    ChangeViewMode(viewMode);
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            eventManager = IoC.Get<EventManager>();
            updater = IoC.Get<Updater>();
        }

        protected override void Start()
        {
            base.Start();
            InitMap();
        }

        /// <summary>
        /// The base Close destroys video and AR and pops the screen. The map is then returned to
        /// zoom-out mode with its camera on before DeInitialize, so it is left in map state for
        /// whatever uses it next.
        /// </summary>
        public override void Close()
        {
            base.Close();
            if (map == null)
                return;
            map.ZoomOutMode = true;
            map.UnityCamera.enabled = true;
            map.DeInitialize();
        }

        protected override void InitVideo()
        {
            base.InitVideo();
            // Lap count comes from the event and lap length from the route, so both the video and
            // the AR controller get the same lap geometry.
            if (video != null && IsMultiLap)
                video.SetMultiLap(settings.EventData.Laps, settings.Route.RouteInfo.LapLength);
        }

        protected override void InitAR()
        {
            base.InitAR();

            if (arController != null)
            {
                // Online race mode is on only for events that are not group rides. A group ride
                // with event data still counts as a group ride.
                arController.OnlineRaceMode = settings.EventData != null && settings.GroupRide == null;
                arController.GroupLeaderUserId = settings.GroupRide?.LeaderId ?? -1;
                // With no event data (a free ride or a group ride), idle animations are locked.
                if (settings.EventData == null)
                    arController.LockIdleAnimations = true;
                    
                if (IsMultiLap)
                    arController.SetMultiLap(settings.EventData.Laps, settings.Route.RouteInfo.LapLength);
            }
        }

        /// <summary>
        /// Runs from Start and reads settings.GroupRide directly, so Initialize must already have
        /// set settings. If no RouteMapController exists in the scene, map stays null and Close
        /// skips its map cleanup.
        /// </summary>
        protected virtual void InitMap()
        {
            map = UnityEngine.Object.FindObjectOfType<RouteMapController>();
            if (map == null)
                return;

            map.GroupLeaderUserId = settings.GroupRide?.LeaderId ?? -1;
            map.Initialize(updateResolver, screen);
        }

        protected override void Update()
        {
            base.Update();

            // frameCounter is -1 before the first base Update and 0 after it. So this stamps the
            // time of the first frame, which the 5-second auto-video window counts from.
            if (frameCounter == 0)
                viewModeTimestamp = Clock.Now;
            
            UpdateViewMode();
            CheckPanoramaViewMode();
        }

        /// <summary>
        /// The map is shown with panorama turned off. ShowVideo restores the user's panorama
        /// setting.
        /// </summary>
        protected virtual void ShowMap()
        {
            map.UnityCamera.enabled = true;
            if (video != null)
                video.UnityCamera.enabled = false;
            if (arController != null)
                arController.AllowPanorama = false;
                
        }

        protected virtual void ShowVideo()
        {
            map.UnityCamera.enabled = false;
            if (video != null)
                video.UnityCamera.enabled = true;
            if (arController != null)
                arController.AllowPanorama = userManager.GetSettings().AllowPanorama;
        }

        /// <summary>
        /// For the first 5 seconds after the first frame, the view switches to Video on its own
        /// once the video reports Prepared. Example: if the video is prepared at 3 s, the view
        /// switches. If it is prepared at 7 s, the screen stays on the map until ViewMode is set.
        /// </summary>
        private void UpdateViewMode()
        {
            if (!viewModeChanged && Clock.SecondsSince(viewModeTimestamp) < 5 && video != null && video.Prepared)
                ViewMode = TrainingViewMode.Video;

            UpdateChangeViewModeAnimation();
        }

        private void UpdateChangeViewModeAnimation()
        {
            if (changeViewModeAnimation == null)
                return;

            // The Completed callback runs on the frame after the animation finishes, and only
            // then. For a switch to Video, that callback is ShowVideo, so the video camera takes
            // over only after the zoom ends.
            if (changeViewModeAnimation.IsFinished)
            {
                changeViewModeAnimation.Completed?.Invoke();
                changeViewModeAnimation = null;
            }
            else
                map.ZoomToVideoState = (float)changeViewModeAnimation.GetValue();
        }

        private void CheckPanoramaViewMode()
        {
            if (arController == null)
                return;

            // Culling is left alone while a view change is animating. It is applied again on the
            // first frame after the animation is cleared.
            if (changeViewModeAnimation != null)
                return;

            if (ViewMode == TrainingViewMode.Video && video != null)
            {
                // A culling mask of 0 makes the video camera render no layers while a panorama is
                // selected. Otherwise it renders the fixed mask.
                if (arController.SelectedPanorama != null)
                    video.UnityCamera.cullingMask = 0;
                else
                    video.UnityCamera.cullingMask = 512;
            }
        }

        protected void NetworkController_ConnectionStateChanged(MPCommon.ClientState state)
        {
            if (UIMpClientStateHelper.ShouldLogStateChange(state))
                log.Warn($"Network connection refused reason:{state}");   
            
            switch (state)
            {
                // connection established, but server rejected it because of old client 
                case MPCommon.ClientState.ServerRefusedOldClient:
                    // Events and group rides get the update-required dialog. Free rides only get a
                    // flash message.
                    if (EventMode)
                    {
                        (screen as BaseRouteTrainingScreen).ShowUpdateRequiredDialog();
                    }
                    else 
                    {
                        ShowMpClientStateMessage(state);
                    }
                    break;
                case MPCommon.ClientState.DisconnectedByNetwork:
                    var networkDisconnectedInterval = DateTime.UtcNow.Subtract(networkController.LastNetworkDisconnectTimestamp);
                    // The message appears only when more than 30 s have passed since the
                    // controller's last recorded disconnect. Example: 12 s gives no message, 31 s
                    // shows it.
                    if (networkDisconnectedInterval.TotalSeconds > 30)
                    {
                        ShowMpClientStateMessage(state);
                    }
                    break;
                
                default:
                    if (UIMpClientStateHelper.ShouldShowFlashMessage(state))
                        ShowMpClientStateMessage(state);
                    break;
            }
        }

        private static void ShowMpClientStateMessage(MPCommon.ClientState state)
        {
            FlashMessageFactory
                .Create(
                    UIMpClientStateHelper.UIMessageString(state), 
                    FlashMessageType.Error, 
                    FlashMessageLocation.Bottom, 
                    6)
                .Show();
        }

        /// <summary>
        /// The screen is closed before any update path. If an Updater was resolved, the in-app
        /// update screen is pushed and started. Otherwise, builds that are not IsLorvavoApp open a
        /// store page for Android, iOS or tvOS. Any other platform does nothing.
        /// </summary>
        public void UpdateApp()
        {
            Close();
                
            if (updater != null)
            {
                var updateScreen = UIRect.Create<UpdateScreen>();
                ScreensController.Push(updateScreen);
                updater.Update();
            }
            else if (!BuildConfig.IsLorvavoApp)
            {
                if (BuildConfig.IsAndroid)
                {
                    HandleAndroidUpdate();
                }
                else if (BuildConfig.IsIOs || BuildConfig.IsTvOs)
                {
                    HandleIOsTvOsUpdate();
                }
            }
        }

        private void HandleAndroidUpdate()
        {
            OpenMarketWithFallback(
                "market://details?id=com.example.trainer",
                "https://store.example/play",
                "Unable to navigate to update page"
            );
        }

        private void HandleIOsTvOsUpdate()
        {
            OpenMarketWithFallback(
                "itms-apps://itunes.apple.com/app/idAPP_STORE_ID",
                "https://store.example/appstore",
                "Unable to navigate to update page"
            );
        }

        /// <summary>
        /// Tries the store link first and falls back to the web page if opening it throws. Only
        /// when both throw does the user see an error flash message and a warning get logged.
        /// </summary>
        private void OpenMarketWithFallback(string marketUrl, string fallbackUrl, string exceptionMessage)
        {
            try
            {
                Application.OpenURL(marketUrl);
            }
            catch(Exception)
            {
                try
                {
                    Application.OpenURL(fallbackUrl);
                }
                catch(Exception)
                {
                    FlashMessageFactory.CreateError(exceptionMessage, FlashMessageLocation.Bottom).Show();
                    log.Warn("Unable to navigate to store nor web");
                }
            }
        }

        protected virtual void ChangeViewMode(TrainingViewMode mode)
        {
            // In the animated path, the map camera is turned on first so the zoom is visible. The
            // duration covers only the remaining distance. Example: from state 0.25, going to
            // Video takes (1 - 0.25) * 0.6 = 0.45 s, and going to Map takes 0.25 * 0.6 = 0.15 s.
            if (AnimateViewModeChange())
            {
                ShowMap();
                if (mode == TrainingViewMode.Video)
                {
                    var duration = (1 - map.ZoomToVideoState) * ChangeViewModeAnimationDuration;
                    changeViewModeAnimation = new FloatAnimation(map.ZoomToVideoState, 1, duration, ShowVideo);
                }
                else if (mode == TrainingViewMode.Map)
                {
                    var duration = map.ZoomToVideoState * ChangeViewModeAnimationDuration;
                    // No completion callback is needed here, because ShowMap has already applied
                    // the map view.
                    changeViewModeAnimation = new FloatAnimation(map.ZoomToVideoState, 0, duration);
                }
            }
            else
            {
                // Without animation, the cameras and the zoom state are set at once to their end
                // values.
                if (mode == TrainingViewMode.Video)
                {
                    ShowVideo();
                    map.ZoomToVideoState = 1;
                }
                else if (mode == TrainingViewMode.Map)
                {
                    ShowMap();
                    map.ZoomToVideoState = 0;
                }
            }
        }

        protected abstract bool AnimateViewModeChange();
    }
}
