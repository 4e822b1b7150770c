/*
 * Root controller of the main UI. Awake resolves services through IoC, subscribes to the event
 * aggregator and hooks low-memory reporting. Start initializes the backend, checks for updates,
 * tries to log in the last user, builds child controllers for screens, flash messages, sounds and
 * the map, then picks the first screen. Afterwards it reacts to bus messages about logouts,
 * quality and scale changes, updates, server time, screen changes and language. Navigation clears
 * or pushes onto the ScreensController and reapplies fullscreen and graphics quality, so it needs
 * the controllers built in Start, which in turn needs the fields set in Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Backtrace.Unity.Services;
using Caliburn.Micro;
using Facebook.Unity;
using Firebase;
using Sydenor.Backend.AR;
using Sydenor.Backend.Analytics.GoogleAnalytic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Event;
using Sydenor.Backend.Graphics;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Login;
using Sydenor.Backend.Monitoring.Messages;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Updater;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils.IO;
using Sydenor.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.DebugBar;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.UI.Map;
using Sydenor.UI.Menu.Settings;
using Sydenor.UI.Sounds;
using Sydenor.UI.Update;
using Sydenor.UI.WebBrowser;
using Sydenor.UI.Workout.FlashMessage;
using Sydenor.Utils;
using PeldaRia;
using PeldaRia.Logging;
using PeldaRia.Scripts.Utils;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.FlashMessage;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Profiling;

namespace Sydenor.UI {
    public class UIController : MonoBehaviourWithLog,
        IHandle<ApiForceLogoutMessage>,
        IHandle<GraphicsQualityChangedMessage>,
        IHandle<VideoQualityChangedMessage>,
        IHandle<UIScaleChangedMessage>,
        IHandle<UpdateAvailableMessage>,
        IHandle<ServerTimeSynchronizedMessage>,
        IHandle<ScreenAppearedMessage>,
        IHandle<MonitoringLogoutMessage>,
        IHandle<UserRefreshedMessage>,
        IHandle<SelectedLanguageChangedMessage>,
        IHandle<DoLogoutUserMessage> {
        private IEventAggregator messenger;

        private ILoginManager loginManager;
        private UserDao userDao;
        private AppSettingsManager appSettingsManager;
        private RouteVideoManager routeVideoManager;
        private GoogleAnalytics googleAnalytics;
        private LoggingManager loggingManager;
        private RefreshManager refreshManager;
        private Updater updater;
        /// <summary>
        /// Holds the ids returned by PauseAllVideoDownloads when tvOS pauses the app; null means
        /// there is nothing to resume.
        /// </summary>
        private List<int> pausedVideoDownloads;

        private ScreensController screensController;

        private MyCanvasScaler canvasScaler;
        private WorkoutFlashMessagesController workoutFlashMessages;

        /// <summary>
        /// Counts low-memory events since startup and is sent with each report, so the first report
        /// carries 1.
        /// </summary>
        private int lowMemoryCounter;

        //region MonoBehaviour

        private void Awake() {
            loginManager = IoC.Get<ILoginManager>();
            appSettingsManager = IoC.Get<AppSettingsManager>();
            userDao = IoC.Get<UserDao>();
            routeVideoManager = IoC.Get<RouteVideoManager>();
            messenger = IoC.Get<IEventAggregator>();
            updater = IoC.Get<Updater>();
            googleAnalytics = IoC.Get<GoogleAnalytics>();
            loggingManager = IoC.Get<LoggingManager>();
            refreshManager = IoC.Get<RefreshManager>();

            // Registers this object for every IHandle interface it implements; OnDestroy removes
            // the subscription.
            messenger.SubscribeBeginOnUIThread(this);

            // The app config value overrides the editor platform type only when it is non-null;
            // otherwise the current value stays.
            UIScreen.EditorPlatformType = AppConfig.EditorPlatformType ?? UIScreen.EditorPlatformType;

            InitLowMemory();
            InitEditorQualityAndFps();
        }

        private void Start() {
            // InitBackend logs, quits and rethrows on failure; catching here ends Start, so no
            // screen or child controller is created.
            try {
                InitBackend();
            }
            catch (Exception e) {
                return;
            }

            updater?.CheckForUpdate();
            TryLoginLastLoggedUser();
            refreshManager.Start();

            LogSomeInfo();
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            // MyCanvasScaler must sit on this same GameObject; UpdateUIScale and the
            // ScreenAppearedMessage handler use it without null checks.
            canvasScaler = GetComponent<MyCanvasScaler>();
            // Each controller gets its own stretched child; under Unity UI, later siblings render
            // above earlier ones, so flash messages and the debug bar sit over the screens.
            screensController = AddController<ScreensController>("Screens");
            AddController<FlashMessagesController>("FlashMessages");
            workoutFlashMessages = AddController<WorkoutFlashMessagesController>("WorkoutFlashMessages");
            if (AppConfig.ShowDebugBar) AddController<DebugBarController>("DebugBar");

            // Sounds are parented to this object, while the map object is created at the scene
            // root.
            GameObject soundsGameObject = new GameObject("Sounds") { transform = { parent = transform } };
            soundsGameObject.AddComponent<SoundsController>();

            GameObject mapGameObject = new GameObject("Map");
            mapGameObject.AddComponent<RouteMapController>();
            mapGameObject.layer = 8;

            // This must come after the screens controller exists, since every navigation path
            // pushes onto it.
            NavigateToStartupScreen();
        }
        private void Update() {
            if (loginManager == null) {
                return;
            }

            // The Apple sign-in manager is pumped once per frame through the login manager.
            loginManager.UpdateAppleAuthManager();
        }
        private void OnDestroy() {
            messenger.Unsubscribe(this);
        }
        private void OnApplicationPause(bool pause) {
            OnApplicationPauseTvOs(pause);
        }
        //endregion

        //region navigation
        public void ShowDashboard() {
            // Clearing before pushing makes the dashboard the only screen on the stack; the unload
            // runs a frame later, after this frame's screen changes have completed.
            screensController.Clear();
            StartCoroutine(UnloadUnusedAssetsInNextFrame());
            // The type arguments follow the base, desktop, mobile and Apple TV pattern of the
            // dashboard screen classes.
            var screen = UIScreen.CreateScreen<Dashboard.DashboardScreenBase, Dashboard.DashboardScreenDesktop, Dashboard.DashboardScreenMobile, Dashboard.DashboardScreenAppleTv>();
            screensController.Push(screen);

            SetFullScreen(true);
        }

        public void ShowSportProfileSelection()
        {
            // Unlike ShowDashboard this does not clear the stack, and one class fills every
            // platform slot.
            var screen = UIScreen.CreateScreen<Login.SportProfileSelectionScreen, Login.SportProfileSelectionScreen, Login.SportProfileSelectionScreen, Login.SportProfileSelectionScreen>();
            screensController.Push(screen);

            SetFullScreen(true);
        }

        private void ShowUpdateScreen() {
            // Triggers the updater first, then shows the update screen on top of the current
            // stack; the update flash message button leads here.
            updater?.Update();
            var updateScreen = UIRect.Create<UpdateScreen>();
            screensController.Push(updateScreen);
        }

        public void ShowLogin() {
            screensController.Clear();
            StartCoroutine(UnloadUnusedAssetsInNextFrame());
            Login.LoginScreenBase screen;
            // Android builds get the desktop variant without navigation in the desktop slot.
            if (BuildConfig.IsAndroid) {
                screen = UIScreen.CreateScreen<Login.LoginScreenBase, Login.LoginScreenDesktopNoNavigation, Login.LoginScreenMobile, Login.LoginScreenAppleTv>();
            } else {
                screen = UIScreen.CreateScreen<Login.LoginScreenBase, Login.LoginScreenDesktop, Login.LoginScreenMobile, Login.LoginScreenAppleTv>();
            }
            screensController.Push(screen);

            // The login screen runs windowed, which also reapplies graphics quality and resolution
            // for the non-fullscreen case.
            SetFullScreen(false);
        }

        public void Logout() {
            // Analytics properties are cleared and the login screen shown before the session ends;
            // the web SDK teardown message goes out last.
            googleAnalytics.UserProperties = null;
            ShowLogin();
            loginManager.Logout();
            messenger.PublishOnUIThread(new DestroyBrazeWebSdkMessage());
        }
        //endregion

        //region init

        private void InitLowMemory() {
            // Low-memory handling is hooked only in the editor and on Android, iOS and tvOS; the
            // handler reports device and memory figures, then unloads unused assets.
            if (BuildConfig.IsEditor || BuildConfig.IsAndroid || BuildConfig.IsIOs || BuildConfig.IsTvOs) {
                lowMemoryCounter = 0;
                Application.lowMemory += () => {
                    lowMemoryCounter++;
                    googleAnalytics.LogLowMemory(
                        SystemInfo.deviceModel, SystemInfo.deviceName, SystemInfo.deviceUniqueIdentifier,
                        Profiler.GetTotalReservedMemoryLong(), Profiler.GetTotalAllocatedMemoryLong(), Profiler.GetMonoUsedSizeLong(),
                        lowMemoryCounter,
                        Time.realtimeSinceStartup);
                    Resources.UnloadUnusedAssets();
                };
            }
        }

        private static void InitEditorQualityAndFps() {
        }

        private void InitBackend() {
            try {
                // Order is settings, platform methods, AR, then route video. Any failure is logged
                // as fatal, the app quits with code -1, and the exception propagates to Start.
                IoC.Get<AppSettingsManager>().Init();
                IoC.Get<PlatformMethods>().Init();
                IoC.Get<ARManager>().Init();
                IoC.Get<RouteVideoManager>().Init();
            }
            catch (Exception e) {
                SydenorLogger.GetLogger(this).Fatal(e, "Backend init failed: " + ExceptionUtils.StrictToString(e));
                ApplicationUtils.Quit(-1);
                throw;
            }
        }

        private void LayoutWorkoutFlashMessages() {
            // Guards calls made before Start has created the workout flash messages controller.
            if (workoutFlashMessages != null) workoutFlashMessages.SetPositionAndLayout();
        }

        private void TryLoginLastLoggedUser() {
            try {
                // A failed automatic login is only logged, so startup continues and
                // NavigateToStartupScreen falls back to the login screen when IsLogged is false.
                loginManager.LoginLastLoggedUser();
            } catch (Exception ex) {
                log.Error(ex, "TryLoginLastLoggedUser failed: " + ex.Message);
            }
        }

        private void LogSomeInfo() {
            const string prefixAvailableDiskSpace = "Available disk space";

            // Any exception while gathering these values is caught and dropped, so diagnostics
            // never stop startup.
            try {
                var freeSpace = Units.FormatMemory(FilesystemUtils.GetFreeSpace());
                log.Info($"{prefixAvailableDiskSpace}: {freeSpace}");
                log.Info(
                    $"VRAM: {SystemInfo.graphicsMemorySize}, " +
                    $"CPUs: {SystemInfo.processorCount}, " +
                    $"shaderLevel: {SystemInfo.graphicsShaderLevel}"
                );

                int estimatedPixelFillrate = GraphicsQuality.GetEstimatedPixelFillrate();
                log.Info($"Estimated pixel fillrate: {estimatedPixelFillrate}");
            }
            catch (Exception e) {
            }
        }
        //endregion //init

        //region private

        private void NavigateToStartupScreen() {
            // Logged in with the account set and no sport profile leads to sport selection; logged
            // in with a profile leads to the dashboard. Logged in without the account set means
            // logout and login screen; not logged in means login screen. Analytics user properties
            // are set only for a fully set-up user.
            if (loginManager.IsLogged) {
                // userData is loaded before the account check but used only after it passes.
                var userData = userDao.Load(loginManager.LoggedUserId);

                if (!loginManager.GetLoggedUserAccountSet()) {
                    loginManager.Logout();
                    googleAnalytics.UserProperties = null;
                    ShowLogin();
                    return;
                }

                googleAnalytics.UserProperties = new GaUserProperties(userData);

                var loggedUser = userDao.LoadSettings(loginManager.LoggedUserId);
                var displaySportOnboarding = loggedUser.SelectedSportProfile == SportProfile.Unselected;

                if (displaySportOnboarding)
                {
                    ShowSportProfileSelection();
                }
                else
                {
                    ShowDashboard();
                }
            } else {
                googleAnalytics.UserProperties = null;
                ShowLogin();
            }
        }

        private T AddController<T>(string name) where T : Component {
            // The child has scale 1 under this transform; anchors 0..1 with zero sizeDelta and
            // position make the RectTransform exactly fill its parent.
            var go = new GameObject(name) {
                transform = {
                    parent = transform,
                    localScale = Vector3.one,
                },
            };
            var rt = go.AddComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(0, 0);
            rt.anchorMin = new Vector2(0, 0);
            rt.anchorMax = new Vector2(1, 1);
            rt.sizeDelta = new Vector2(0, 0);
            return go.AddComponent<T>();
        }

        private void SetFullScreen(bool fullScreen) {
            Screen.fullScreen = fullScreen;
            UpdateGraphicsQuality(fullScreen);
        }

        private void UpdateGraphicsQuality(bool fullScreen) {
            var settings = appSettingsManager.Load();

            int graphicQuality = settings.GraphicsQuality;

            // NoChangeLevel is replaced by NormalLevel and saved, so later loads see normal
            // directly.
            if (graphicQuality == GraphicsQuality.NoChangeLevel) {
                graphicQuality = GraphicsQuality.NormalLevel;
                appSettingsManager.Save(s => s.GraphicsQuality = graphicQuality);
            }

            QualitySettings.SetQualityLevel(graphicQuality);
            // Only low, normal and high levels write GraphicQuality metadata; any other level
            // leaves the previous value.
            switch (graphicQuality) {
                case GraphicsQuality.LowLevel: loggingManager.SetUserMetadata("GraphicQuality", "low"); break;
                case GraphicsQuality.NormalLevel: loggingManager.SetUserMetadata("GraphicQuality", "normal"); break;
                case GraphicsQuality.HighLevel: loggingManager.SetUserMetadata("GraphicQuality", "high"); break;
            }
            loggingManager.SetUserMetadata("PreferredQuality", settings.VideoQuality.ToString());

            var isIPhone = Application.platform == RuntimePlatform.IPhonePlayer;
            // iPhone disables shadows at every level. Elsewhere, normal quality and every tvOS
            // level get distance 40, high resolution and 2 cascades, so tvOS at HighLevel still
            // takes the first branch. High quality elsewhere gets 60, very high and 4 cascades,
            // and low keeps the current shadow settings.
            if (isIPhone) {
                QualitySettings.shadows = ShadowQuality.Disable;
            }
            else {
                if (graphicQuality == GraphicsQuality.NormalLevel || BuildConfig.IsTvOs) {
                    QualitySettings.shadowDistance = 40;
                    QualitySettings.shadowResolution = ShadowResolution.High;
                    QualitySettings.shadowCascades = 2;
                }
                else if (graphicQuality == GraphicsQuality.HighLevel) {
                    QualitySettings.shadowDistance = 60;
                    QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
                    QualitySettings.shadowCascades = 4;
                }
            }

            // The resolution depends on the quality level, and the requested fullscreen state is
            // passed along with it.
            var res = GraphicsQuality.GetScreenResolution(graphicQuality);
            Screen.SetResolution(res.x, res.y, fullScreen);
        }

        private void UpdateUIScale() {
            // Only a BaseScreen on top is handled; any other top leaves the scaler unchanged.
            var screenControllerTop = screensController.Top as BaseScreen;
            if (screenControllerTop == null) {
                return;
            }

            var reference = canvasScaler.referenceResolution;
            var height = screenControllerTop.Orientation == ScreenOrientation.Portrait
                ? UIUtils.PortraitHeight
                : UIUtils.DefaultHeight;
            // The reference height is the orientation's height divided by the screen's scale, with
            // 0 treated as 1, and the width is kept. Example: mobile landscape 576 with
            // ScreenScale 1.5 gives 384.
            var screenScale = screenControllerTop.ScreenScale == 0 ? 1 : screenControllerTop.ScreenScale;
            reference.y = height / screenScale;
            canvasScaler.referenceResolution = reference;
        }
        //endregion

        //region messages

        void IHandle<VideoQualityChangedMessage>.Handle(VideoQualityChangedMessage message) {
            var settings = appSettingsManager.Load();
            loggingManager.SetUserMetadata("PreferredQuality", settings.VideoQuality.ToString());
        }

        void IHandle<ApiForceLogoutMessage>.Handle(ApiForceLogoutMessage message) {
            // An invalid client always logs out, whoever is logged in, and shows the app-version
            // error. Other forced logouts apply only when message.UserId matches the logged user,
            // though the ApiLogout analytics event is sent either way.
            if (message.InvalidClient) {
                Analytics.CustomEvent("NotSupportedClient");
                Logout();
                FlashMessageFactory.CreateError(I18n.Other.Get("loginInvalidAppVersion"), FlashMessageLocation.Bottom, 6f).Show();
                return;
            }

            Analytics.CustomEvent("ApiLogout");
            if (loginManager.LoggedUserId != message.UserId) {
                return;
            }

            Logout();
            FlashMessageFactory.CreateError(I18n.Other.Get("apiForceLogout"), FlashMessageLocation.Bottom, 6f).Show();
        }

        void IHandle<MonitoringLogoutMessage>.Handle(MonitoringLogoutMessage message) {
            // Ignored when nobody is logged in.
            if (loginManager.IsLogged) {
                Logout();
            }
        }

        void IHandle<GraphicsQualityChangedMessage>.Handle(GraphicsQualityChangedMessage message) {
            // Reapplies quality with the current fullscreen state so that state does not change.
            UpdateGraphicsQuality(Screen.fullScreen);
        }

        void IHandle<UIScaleChangedMessage>.Handle(UIScaleChangedMessage message) {
            UpdateUIScale();
        }

        void IHandle<UpdateAvailableMessage>.Handle(UpdateAvailableMessage message) {
            // The flash message names the new version, and its button calls ShowUpdateScreen.
            FlashMessageFactory.CreateActionMessage(
                I18n.General.Get("updateAvailableMessage") + " (" + message.UpdateInfo.Version + ")",
                I18n.General.Get("updateButton"), ShowUpdateScreen,
                FlashMessageLocation.Bottom, 30).Show();
        }

        void IHandle<ServerTimeSynchronizedMessage>.Handle(ServerTimeSynchronizedMessage message) {
            // The absolute value catches clocks off in either direction. Example: an offset of -60
            // minutes gives 60 > 55 and warns; exactly 55 does not.
            var offsetBigger55Min = Math.Abs(message.Offset.TotalMinutes) > 55;
            if (offsetBigger55Min) {
                FlashMessageFactory.CreateWarning(I18n.Other.Get("netMultiplayerIncorrectTime"), FlashMessageLocation.Bottom, 6).Show();
            }
        }

        void IHandle<ScreenAppearedMessage>.Handle(ScreenAppearedMessage message) {
            // Workout screens use a fixed 16:9 reference, 1600x900 on mobile and 1920x1080
            // elsewhere, with match 0. Every other screen resets to 1024x768 with match 1, then
            // UpdateUIScale adjusts the height for its orientation and scale.
            if (message.Screen is Sydenor.UI.Workout.Common.BaseWorkoutScreen || message.Screen is Sydenor.UI.Workout.Training.WorkoutTrainingScreen) {
                canvasScaler.referenceResolution = UIScreenUtil.Platform() == PlatformType.Mobile
                    ? new Vector2(1600, 900)
                    : new Vector2(1920, 1080);
                canvasScaler.matchWidthOrHeight = 0;
            }
            else {
                canvasScaler.referenceResolution = new Vector2(1024, 768);
                canvasScaler.matchWidthOrHeight = 1;

                UpdateUIScale();
            }
            // ForceUpdate applies the new values at once, so the flash messages are laid out
            // against the updated scaler.
            canvasScaler.ForceUpdate();
            LayoutWorkoutFlashMessages();

            // Unused assets are unloaded only when the screen appeared without a push.
            if (!message.Pushed) Resources.UnloadUnusedAssets();
        }

        void IHandle<UserRefreshedMessage>.Handle(UserRefreshedMessage message) {
            // A null message or user is ignored, keeping the previous analytics properties.
            if (message?.User == null) return;
            googleAnalytics.UserProperties = new GaUserProperties(message.User);
        }

        private IEnumerator UnloadUnusedAssetsInNextFrame() {
            // Waiting one frame lets objects destroyed in the current frame go away before
            // unloading, since Destroy completes at frame end.
            yield return null;
            Resources.UnloadUnusedAssets();
        }

        private void OnApplicationPauseTvOs(bool pause) {
            // Only tvOS pauses and resumes downloads here.
            if (!BuildConfig.IsTvOs) {
                return;
            }

            if (pause) {
                pausedVideoDownloads = routeVideoManager.PauseAllVideoDownloads();
            }
            else {
                if (pausedVideoDownloads != null) {
                    foreach (var videoId in pausedVideoDownloads) {
                        // Each resume is started without awaiting; clearing the list means a
                        // second resume without a pause does nothing.
                        routeVideoManager.ResumeVideoDownloadAsync(videoId);
                    }

                    pausedVideoDownloads = null;
                }
            }
        }

        void IHandle<SelectedLanguageChangedMessage>.Handle(SelectedLanguageChangedMessage message) {
            // A language change rebuilds the UI from the dashboard, clearing the whole screen
            // stack.
            ShowDashboard();
        }

        void IHandle<DoLogoutUserMessage>.Handle(DoLogoutUserMessage message) {
            Logout();
        }

        //endregion //messages
    }
}
