/*
 * Drives the route detail screen. It fills the view first from a route's basic info and later from
 * its detail data, and lets the user start the download of the route's video. The download button
 * is enabled only while the route has a video that the video manager doesn't know yet. It is
 * refreshed after the info is set, after a download is started, and when the manager reports a
 * finished download for the route shown. Services are fetched in Awake; the download event is
 * subscribed in Start and released in OnDestroy.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.UI.Dialog;
using Sydenor.UI.Video;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Dashboard.RouteDetail
{
    public class RouteDetailViewController : ViewController
    {
        private RouteVideoManager videoManager;
        private AppSettingsManager appSettingsManager;
        /// <summary>
        /// Taken from the same game object in Awake; every drawing step goes through it.
        /// </summary>
        private RouteDetailViewBase view;
        /// <summary>
        /// Null until SetInfoData runs. UpdateDownloadButton reads it without a check, so it is
        /// reached only from SetInfoData, or from DownloadVideo and the completion handler after
        /// their null checks.
        /// </summary>
        private RouteInfoData routeInfo;

        public DialogsView DialogsView { get; set; }
        public Action ChangeRouteAction { get; set; }

        protected override void Awake()
        {
            base.Awake();
            videoManager = IoC.Get<RouteVideoManager>();
            appSettingsManager = IoC.Get<AppSettingsManager>();
            view = GetComponent<RouteDetailViewBase>();
        }

        protected override void Start()
        {
            base.Start();
            // Paired with the removal in OnDestroy, so the manager stops calling this controller
            // once it is destroyed.
            videoManager.DownloadCompleted += VideoManager_DownloadCompleted;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            videoManager.DownloadCompleted -= VideoManager_DownloadCompleted;
        }

        public void SetInfoData(RouteInfoData routeInfo, UnitSystem unitSystem)
        {
            this.routeInfo = routeInfo;
            view.SetInfo(routeInfo.Name, routeInfo.CountryCode, routeInfo.VideoScreen, routeInfo.Length, routeInfo.Upclimb, unitSystem);
            // Records are reset to zero because basic info carries none; SetDetailData fills them
            // in right after.
            view.SetRecords(TimeSpan.Zero, TimeSpan.Zero);
            UpdateDownloadButton();
        }

        public void SetDetailData(RouteDetailData routeDetail, UnitSystem unitSystem)
        {
            // The waiting indicator is turned off even for a null detail, so the screen doesn't
            // stay busy. The info shown before stays in place.
            view.SetWaitingIndicator(false);
            if (routeDetail == null)
            {
                return;
            }

            // Detail data repeats the basic info, so the title, figures and download button
            // refresh along with the records.
            SetInfoData(routeDetail.RouteInfo, unitSystem);
            view.SetRecords(routeDetail.UserRecord, routeDetail.Record);
        }

        public void ChangeRoute()
        {
            ChangeRouteAction?.Invoke();
        }

        public void DownloadVideo()
        {
            if (routeInfo == null || !routeInfo.HasVideo)
            {
                return;
            }

            // Picks the video file for the quality saved in the app settings; its size feeds the
            // free-space check.
            var video = RouteUtils.GetVideoForQuality(routeInfo, appSettingsManager.Load().VideoQuality);
            // When space is short, the manager gets the dialogs view and ShowVideoManager, which
            // opens the video manager screen. No download starts then.
            if (!videoManager.CheckFreeSpaceForVideoDownload(video.Size, DialogsView, ShowVideoManager))
            {
                return;
            }

            // A false result is only logged. The button is still refreshed, so it stays enabled if
            // the manager did not record the video.
            if (!videoManager.StartVideoDownloadAsync(routeInfo.Id, video, RouteUtils.GetSupportedSportsForRoute(routeInfo), routeInfo.Name))
            {
                log.Warn($"Video download of route {routeInfo.Id} not started");
            }
            UpdateDownloadButton();
        }

        private void ShowVideoManager()
        {
            var screensController = GetComponentInParent<ScreensController>();
            // Does nothing when no ScreensController is found among the parents.
            screensController?.Push(VideoManagerScreenBase.CreateScreen());
        }

        private void UpdateDownloadButton()
        {
            // a video known to the manager is downloaded or being downloaded
            view.SetDownloadable(routeInfo.HasVideo && videoManager.GetVideoInfo(routeInfo.Id) == null);
        }

        private void VideoManager_DownloadCompleted(int routeId)
        {
            // Skips completions for other routes, and events that reach a destroyed controller or
            // one that has no route set yet.
            if (IsDestroyed || routeInfo == null || routeInfo.Id != routeId)
            {
                return;
            }

            UpdateDownloadButton();
        }
    }
}
