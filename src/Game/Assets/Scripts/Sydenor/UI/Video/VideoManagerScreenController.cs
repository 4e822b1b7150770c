/*
 * Connects the video manager screen to the route video backend. In Start it subscribes to download
 * completion and fills the screen with videos for the selected sport. While enabled it polls
 * download progress every 0.2 seconds. Each user action calls RouteVideoManager and then pushes
 * the resulting status back to the screen. It finds its screen with GetComponent, so it must sit
 * on the same GameObject as a VideoManagerScreenBase.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Route.Video;
using Sydenor.UI.Common.Screens;
using PeldaRia;
using Sydenor.Backend.User.Settings;

namespace Sydenor.UI.Video
{
    public class VideoManagerScreenController : BaseScreenController
    {
        private VideoManagerScreenBase screen;
        private RouteVideoManager videoManager;

        protected override void Awake()
        {
            base.Awake();
            videoManager = IoC.Get<RouteVideoManager>();
            screen = GetComponent<VideoManagerScreenBase>();
        }

        protected override void Start()
        {
            base.Start();
            // Subscribed here and removed in OnDestroy, so the backend keeps no handler for a
            // destroyed screen.
            videoManager.DownloadCompleted += RouteVideoManager_DownloadCompleted;

            ReloadScreen();
        }

        private void OnEnable()
        {
            // Unity finds the method by this name string, so renaming UpdateDownloadProgress
            // without changing the string stops the polling. Polling starts at once, repeats every
            // 0.2 s and stops in OnDisable.
            InvokeRepeating("UpdateDownloadProgress", 0, 0.2f);
        }

        private void OnDisable()
        {
            CancelInvoke("UpdateDownloadProgress");
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            videoManager.DownloadCompleted -= RouteVideoManager_DownloadCompleted;
        }

        private void RouteVideoManager_DownloadCompleted(int routeId)
        {
            RouteVideoDownloadStatus status = GetDownloadStatus(routeId);
            // A download that ends as Cancelled is deleted, which also reloads the list. Any other
            // outcome refreshes that row's status and final progress.
            switch (status)
            {
                case RouteVideoDownloadStatus.Cancelled:
                    DeleteVideo(routeId);
                    break;
                default:
                    screen.UpdateDownloadStatus(routeId, status);
                    RouteVideoDownloadProgress progress = GetDownloadProgress(routeId);
                    screen.UpdateDownloadProgress(routeId, (float)progress.Value);
                    break;
            }
        }

        public bool RestartVideoDownloadAsync(int routeId)
        {
            RouteVideoInfo info = videoManager.GetVideoInfo(routeId);
            if (info == null) return false;
            // Fails before anything is deleted when the route is unknown or there is not enough
            // free space for its size.
            if (videoManager.CheckFreeSpaceForVideoDownload(info.Size) == false) return false;

            // Download parameters are copied from info first. Only then is the existing video
            // deleted and a new download started with them.
            RouteVideoData routeVideoData = new RouteVideoData();
            routeVideoData.Url = info.Url;
            routeVideoData.Size = info.Size;
            routeVideoData.Quality = info.Quality;
            routeVideoData.IsOFlow = info.OpticalFlow;

            videoManager.DeleteVideo(routeId);
            bool result = videoManager.StartVideoDownloadAsync(routeId, routeVideoData, info.Sports, info.Name);

            RouteVideoDownloadStatus status = GetDownloadStatus(routeId);
            screen.UpdateDownloadStatus(routeId, status);
            return result;
        }

        public bool ResumeVideoDownloadAsync(int routeId)
        {
            RouteVideoInfo info = videoManager.GetVideoInfo(routeId);
            // Without video info, the free-space check is skipped and the resume is attempted
            // anyway.
            if (info != null)
            {
                if (videoManager.CheckFreeSpaceForVideoDownload(info.Size) == false) return false;
            } 
  
            bool result = videoManager.ResumeVideoDownloadAsync(routeId);

            RouteVideoDownloadStatus status = GetDownloadStatus(routeId);
            // Status is read back from the backend after the call rather than assumed, so the row
            // can show a transitional state such as Pausing.
            screen.UpdateDownloadStatus(routeId, status);
            return result;
        }

        public void PauseVideoDownload(int routeId)
        {
            videoManager.PauseVideoDownload(routeId);

            RouteVideoDownloadStatus status = GetDownloadStatus(routeId);
            screen.UpdateDownloadStatus(routeId, status);
        }

        public void CancelVideoDownload(int routeId)
        {
            videoManager.CancelVideoDownload(routeId);

            RouteVideoDownloadStatus status = GetDownloadStatus(routeId);
            screen.UpdateDownloadStatus(routeId, status);
        }

        public bool DeleteVideo(int routeId)
        {
            bool result = videoManager.DeleteVideo(routeId);
            // Only a successful delete rebuilds the list and removes the row.
            if (result) ReloadScreen();
            return result;
        }

        public RouteVideoDownloadStatus GetDownloadStatus(int routeId)
        {
            return videoManager.GetVideoDownloadStatus(routeId); 
        }

        public RouteVideoDownloadProgress GetDownloadProgress(int routeId)
        {
            return videoManager.GetVideoDownloadProgress(routeId);
        }

        public void SelectRoute(int routeId)
        {
            // The selection is published on the UI thread through the inherited messenger, then
            // the screen stack pops back to its first screen.
            messenger.PublishOnUIThread(new RouteSelectedMessage(routeId, null, RouteSelectionContext.DashboardRoute));
            ScreensController.PopToFirst();
        }

        private void ReloadScreen()
        {
            IReadOnlyList<RouteVideoInfo> videoInfos = videoManager.GetVideoInfos();
            var filteredVideoInfos = new List<RouteVideoInfo>();
            foreach (RouteVideoInfo info in videoInfos)
            {
                // Untagged videos always show. Tagged ones show only if their flags contain the
                // current profile's sport: a Cycling|Running video shows under both profiles, a
                // Cycling-only one only under Cycling. With any other profile, only untagged
                // videos appear.
                if (info.Sports == SportFlags.None)
                {
                    filteredVideoInfos.Add(info);
                }
                else if (SelectedSportProfile == SportProfile.Cycling)
                {
                    if (info.Sports.HasFlag(SportFlags.Cycling))
                    {
                        filteredVideoInfos.Add(info);
                    }
                }
                else if (SelectedSportProfile == SportProfile.Running)
                {
                    if (info.Sports.HasFlag(SportFlags.Running))
                    {
                        filteredVideoInfos.Add(info);
                    }
                }
            }
            screen.Data = new List<RouteVideoInfo>(filteredVideoInfos);
            screen.ReloadList();
        }

        private void UpdateDownloadProgress()
        {
            foreach (RouteVideoInfo info in screen.Data)
            {
                RouteVideoDownloadStatus status = GetDownloadStatus(info.RouteId);
                // Monitoring builds refresh every row's status on each tick. All builds refresh
                // progress only for rows that are Running.
                if (BuildConfig.IsMonitoringApp)
                {
                    screen.UpdateDownloadStatus(info.RouteId, status);
                }
                if (status == RouteVideoDownloadStatus.Running)
                {
                    RouteVideoDownloadProgress progress = GetDownloadProgress(info.RouteId);
                    screen.UpdateDownloadProgress(info.RouteId, (float)progress.Value);
                }
            }
        }
    }
}
