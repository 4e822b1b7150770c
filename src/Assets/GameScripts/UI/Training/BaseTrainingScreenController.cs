/*
 * Shared controller for training screens. It resolves services in Awake, builds training,
 * analytics, video and AR in a fixed order in Initialize, and tears them down in Close. Subclasses
 * supply the training, analytics and moving-checker setup and override the Do* hooks. Start,
 * pause, resume and finish all go through the ITraining instance first. Video and AR playback
 * follow only when the training accepts the change. Video downloads are paused for the life of the
 * screen, and the same IDs are resumed on Close.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Quality;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.AR;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using Sydenor.UI.Menu.Settings;
using Sydenor.UI.Video;
using Sydenor.Utils;
using PeldaRia.AR;
using PeldaRia.Trajectories;
using PeldaRia.UI.FlashMessage;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.UI.Training
{
    public abstract class BaseTrainingScreenController : BaseScreenController,
        IHandle<UserSettingsChangedMessage>,
        IHandle<VideoQualityChangedMessage>
    {
        protected const float TryAutoStartInterval = 1;
        protected const float TryAutoStartDelay = 5;

        /// <summary>
        /// Starts at -1 so that the first Update makes it 0, which marks the first frame for
        /// subclasses.
        /// </summary>
        protected long frameCounter = -1;

        protected bool autoPaused;
        /// <summary>
        /// Set together with autoPaused when the training pauses itself because the rider stopped.
        /// ResumeTraining clears it after a successful resume.
        /// </summary>
        protected bool autoResume;
        
        protected BaseTrainingScreen screen;
        protected AppSettingsManager appSettingsManager;
        protected IUserManager userManager;
        protected TrainingManager trainingManager;
        protected RouteVideoManager routeVideoManager;

        protected TrainingScreenSettings settings;
        protected TrainingScreenAnalytics analytics;
        protected ITraining training;
        protected RouteVideo video;
        protected TrainingARController arController;
        protected UserSettingsData userSettings;
        protected Trajectory trajectory;
        protected RidersUpdateResolver updateResolver;
        protected MovingChecker movingChecker;
        protected TrainingPlaybackHelper playbackHelper;
        
        /// <summary>
        /// IDs of the downloads paused in Initialize. Close resumes exactly these IDs.
        /// </summary>
        private List<int> pausedVideoDownloads;

        protected ARData ArData => settings?.ArData;
        protected RouteDetailData RouteData => settings?.Route;
        
        protected override void Awake()
        {
            base.Awake();
            screen = this.GetScreen<BaseTrainingScreen>();
            appSettingsManager = IoC.Get<AppSettingsManager>();
            userManager = IoC.Get<IUserManager>();
            trainingManager = IoC.Get<TrainingManager>();
            routeVideoManager = IoC.Get<RouteVideoManager>();
        }
        
        public abstract void ShowMenu();

        /// <summary>
        /// The order matters. Analytics must exist before InitVideo and InitAR report to it, and
        /// InitVideo must run before InitAR, because AR is built only when a video exists. Dynamic
        /// quality adaptation gets arController, which is still null if AR was skipped or failed.
        /// </summary>
        public virtual void Initialize(TrainingScreenSettings settings)
        {
            this.settings = settings;
            userSettings = userManager.GetSettings();
            trajectory = RouteUtils.TrajectoryForRoute(settings.Route);
            updateResolver = new RidersUpdateResolver(settings.Route.RouteInfo.Length);
            
            PauseVideoDownloads();
            InitAnalytics();
            InitTraining();
            InitMovingChekcer();
            InitVideo();
            InitAR();
            InitDynamicQualityAdaptation();
        }
        
        /// <summary>
        /// The video and AR objects are destroyed before the screen stack is popped, and the paused
        /// downloads are resumed.
        /// </summary>
        public virtual void Close()
        {
            if (video != null)
                Destroy(video.gameObject);
            
            if (arController != null)
                Destroy(arController.gameObject);
            
            ResumeVideoDownloads();

            if (ScreensController != null)
                ScreensController.PopTo(screen);

            screen.Close();
        }
        
        protected virtual void Update()
        {
            frameCounter++;
            movingChecker?.CheckMoving();
        }

        protected abstract void InitAnalytics();
        protected abstract void InitTraining();
        protected abstract void CreateActivityAndShowDetailScreen();
        
        protected virtual void InitVideo()
        {
            // A route without video leaves video null, so AR, the view switch logic and quality
            // changes all skip their video work.
            if (!settings.Route.RouteInfo.HasVideo)
            {
                analytics.Video(VideoUseType.none);
                return;
            }

            var videoGO = new GameObject("Video");
            videoGO.layer = 9;
            video = videoGO.AddComponent<RouteVideo>();
            video.SetVideoPoints(settings.Route.VideoPoints);

            // A downloaded file takes priority over streaming. A size mismatch against the stored
            // info is only logged, and playback still uses the file.
            if (routeVideoManager.ContainsVideoFile(settings.Route.Id))
            {
                analytics.Video(VideoUseType.download);
                var videoInfo = routeVideoManager.GetVideoInfo(settings.Route.Id);
                var videoPath = routeVideoManager.GetVideoFilePath(settings.Route.Id);
                video.SetVideoUrl(videoPath, VideoSource.File);
                
                log.Info($"Setup video player videourl: {videoPath} quality: {videoInfo.Quality}");
                
                var fi = new System.IO.FileInfo(videoPath);
                if (videoInfo.Size != fi.Length)
                {
                    log.Error("Training start video check - Mismatch between expected file info size and real file info size" +
                        $"[route - {videoInfo.RouteId}, quality {videoInfo.Quality}" +
                        $"expected size - {videoInfo.Size}, real size {fi.Length}]");
                }
            }
            else
            {
                analytics.Video(VideoUseType.stream);
                // A saved quality of zero or below falls back to 720. The URL is null when
                // RouteUtils finds no video for that quality.
                int videoQuality = appSettingsManager.Load().VideoQuality;
                if (videoQuality <= 0)
                    videoQuality = 720;

                var url = RouteUtils.GetVideoForQuality(settings.Route.RouteInfo, videoQuality)?.Url;
                video.SetVideoUrl(url, VideoSource.Stream);
                log.Info($"Setup video player videourl: {url} quality: {videoQuality}");
            }
        }
        
        protected virtual void InitAR()
        {
            // AR needs both a video and AR data. In either case, analytics records AR as off.
            if (video == null || settings.ArData == null)
            {
                analytics.AR(false);
                return;
            }

            analytics.AR(true);

            try
            {
                var go = new GameObject("AR");
                go.layer = 9;
                arController = go.AddComponent<TrainingARController>();
                arController.Initialize(video, settings.ArData, trajectory);
                arController.SetUpdateResolver(updateResolver);
                arController.AllowPanorama = userManager.GetSettings().AllowPanorama;
                arController.RiderCameraDistance = userManager.GetSettings().RiderCameraDistance;
                arController.PowerUnit = userManager.GetSettings().PowerUnit;
                // AR starts paused. Resuming it is left to the playback helper when the training
                // resumes.
                arController.Pause();
            }
            catch (Exception ex)
            {
                // If setup throws, the partly built AR object is destroyed and the error is
                // logged, so the training goes on without AR.
                if (arController != null)
                    Destroy(arController.gameObject);

                log.Error(ex, "Loading asset file failed: " + ex.Message);
            }
        }
        
        protected abstract void InitMovingChekcer();
        protected abstract void OnMovingChanged(bool moving);

        /// <summary>
        /// Starts only when the training is prepared and the moving checker reports motion.
        /// </summary>
        protected virtual void TryAutoStartTraining()
        {
            if (training.IsPrepared && movingChecker.IsMoving)
                StartTraining();
        }

        public void StartTraining()
        {
            if (training == null)
                return;

            if (!training.IsPrepared)
                return;

            DoStartTraining();
        }

        protected virtual void DoStartTraining()
        {
        }

        public void PauseTraining()
        {
            if (training == null)
                return;

            DoPauseTraining();
        }

        /// <summary>
        /// If training.Pause returns false, the video and AR keep playing, so playback always
        /// matches the training state.
        /// </summary>
        protected virtual void DoPauseTraining()
        {
            if (!training.Pause())
                return;

            playbackHelper?.Pause();
        }

        public void ResumeTraining()
        {
            if (training == null)
                return;

            // A refused resume leaves autoResume set and skips the playback and DoResumeTraining
            // steps.
            if (!training.Resume())
                return;

            playbackHelper?.Resume();
            autoResume = false;
            DoResumeTraining();
        }

        protected virtual void DoResumeTraining()
        {
        }

        public void FinishTraining()
        {
            if (training == null)
                return;

            if (!training.Finish())
                return;

            // Playback is paused after a successful finish, so the last frame stays on screen.
            playbackHelper?.Pause();
            DoFinishTraining();
        }

        protected virtual void DoFinishTraining()
        {
        }

        /// <summary>
        /// Acts only while the training runs with RouteAutoPause enabled. autoPaused stops it from
        /// pausing again while the rider stays stopped.
        /// </summary>
        protected virtual void CheckAndPerformAutoPause()
        {
            if (!training.IsRunning || !userSettings.RouteAutoPause)
                return;
            
            if (autoPaused || movingChecker.IsMoving)
                return;

            analytics.AutoPause();
            autoPaused = true;
            autoResume = true;
            PauseTraining();
        }

        /// <summary>
        /// Returns false when no activity was created or when it has too few samples for the sport.
        /// importState stays Importing unless the training has an ActivityImport, whose state is
        /// copied.
        /// </summary>
        protected bool CreateActivity(out ActivityData activity, out ActivityImportState importState)
        {
            importState = ActivityImportState.Importing;
            activity = training.CreateActivity();
            if (activity == null)
                return false;

            if (!CheckValidSamplesForSport(activity))
                return false;

            if (training.ActivityImport != null)
                importState = training.ActivityImport.State;

            return true;
        }
        
        private bool CheckValidSamplesForSport(ActivityData activity)
        {
            // Cycling is judged by power samples and running by speed samples. Any other profile
            // throws ArgumentOutOfRangeException.
            switch (SelectedSportProfile)
            {
                case SportProfile.Cycling:
                    return CheckValidSamples(training, activity, SydenorAttribute.Power);
                
                case SportProfile.Running:
                    return CheckValidSamples(training, activity, SydenorAttribute.Speed);
                
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static bool CheckValidSamples(ITraining sourceTraining, ActivityData activity, SydenorAttribute attribute)
        {
            var found = activity.Timeseries.TryGetValue(attribute, out var values);
            if (!found)
                return false;

            // The sample count is compared with MinActivityDuration. Example: with a minimum of 60
            // and 45 power values, the activity is rejected. A series missing for the attribute is
            // rejected too.
            if (values.Count < sourceTraining.MinActivityDuration)
                return false;

            return true;
        }

        private void PauseVideoDownloads()
        {
            pausedVideoDownloads = routeVideoManager.PauseAllVideoDownloads();
        }

        private void ResumeVideoDownloads()
        {
            foreach (var videoId in pausedVideoDownloads)
                routeVideoManager.ResumeVideoDownloadAsync(videoId);
        }

        private void InitDynamicQualityAdaptation()
        {
            this.AddComponent<DynamicQualityAdaptation>().SetArController(arController);
        }

        protected virtual void OnUserSettingsChanged(UserSettingsChangedMessage message)
        {
            // Only camera distance and power unit are copied from the message, and each only when
            // it differs.
            if (arController != null)
            {
                if (arController.RiderCameraDistance != message.Data.RiderCameraDistance)
                    arController.RiderCameraDistance = message.Data.RiderCameraDistance;

                if (arController.PowerUnit != message.Data.PowerUnit)
                    arController.PowerUnit = message.Data.PowerUnit;
            }
        }
        
        protected virtual void OnVideoQualityChanged(VideoQualityChangedMessage message)
        {
            // Only streamed video changes quality. A downloaded file keeps playing as it is, and a
            // quality with no URL leaves the current stream in place.
            if (video != null && video.VideoSource == VideoSource.Stream)
            {
                var url = RouteUtils.GetVideoForQuality(settings.Route.RouteInfo, message.VideoQuality)?.Url;
                if (url != null)
                {
                    video.SetVideoUrl(url, VideoSource.Stream);
                    log.Info($"Setup video player videourl:{url} quality:{message.VideoQuality}");
                }
            }
        }

        /// <summary>
        /// The explicit interface handlers pass to virtual methods so that subclasses can override
        /// the reaction.
        /// </summary>
        void IHandle<VideoQualityChangedMessage>.Handle(VideoQualityChangedMessage message)
        {
            OnVideoQualityChanged(message);
        }

        void IHandle<UserSettingsChangedMessage>.Handle(UserSettingsChangedMessage message)
        {
            OnUserSettingsChanged(message);
        }
    }
}
