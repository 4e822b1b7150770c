using PeldaRia.Video;
using PeldaRia.UI.Controller;
using UnityEngine;
using Sydenor.Backend.Logging;
using Caliburn.Micro;
using Sydenor.Backend.Training.Riders;
using System.Collections.Generic;
using Sydenor.Backend.Route.Detail;
using System;
using System.Linq;

namespace Sydenor.UI.Video
{
    /// <summary>
    /// RouteVideo object. This object wraps the actual video player and transform the common riding data into video control parameters.
    /// </summary>
    public class RouteVideo : MonoBehaviourWithLog, ISpeedSource, IDistanceSource
    {
        /// <summary>
        /// Video control.
        /// </summary>
        public VideoPlayerControl VideoPlayerControl { get; private set; }

        /// <summary>
        /// Video player.
        /// </summary>
        public IVideoPlayer VideoPlayer { get; private set; }

        /// <summary>
        /// Speed source.
        /// </summary>
        public IRouteRider Rider { get; set; }

        /// <summary>
        /// Unity camera to render the video to.
        /// </summary>
        public Camera UnityCamera { get; private set; }

        private GameObject videoPlayerGO;
        private LoggingManager loggingManager;

        private void Awake()
        {
            // Video player object (to be rendered)
            videoPlayerGO = new GameObject("VideoPlayer");
            // Layer 9 must match the camera's cullingMask (1 << 9) below, or VideoCamera does not
            // draw the video.
            videoPlayerGO.layer = 9;

            loggingManager = IoC.Get<LoggingManager>();

            // AVPro is always used here, whatever AndroidVideoPlayerType would select.
            VideoPlayer = videoPlayerGO.AddComponent<AVProVideoPlayer>();

            log.Info("Using AVProVideoPlayer");
            loggingManager.SetUserMetadata("video-player", "AVProVideoPlayer");

            // This object supplies both speed and distance to the control through ISpeedSource and
            // IDistanceSource.
            VideoPlayerControl = new VideoPlayerControl()
            {
                RiderDistance = this,
                RiderSpeed = this,
                VideoPlayer = VideoPlayer
            };

            // Unity camera
            var cameraGO = new GameObject("VideoCamera");
            cameraGO.transform.parent = transform;
            cameraGO.layer = 9;

            UnityCamera = cameraGO.AddComponent<Camera>();
            // Depth -1 draws before cameras with higher depth. Clearing only depth keeps the
            // colour buffer.
            UnityCamera.depth = -1;
            UnityCamera.clearFlags = CameraClearFlags.Depth;
            UnityCamera.cullingMask = 1 << 9;
            UnityCamera.nearClipPlane = 0.05f;

            // Video
            videoPlayerGO.transform.parent = cameraGO.transform; // It needs to be the child for Video renderer to work
            // One unit in front of the camera, well past the 0.05 near clip plane.
            videoPlayerGO.transform.localPosition = Vector3.forward;
        }

        /// <summary>
        /// Speed in km/h.
        /// </summary>
        public float Speed
        {
            get
            {
                if (Rider != null)
                    return (float)Rider.Speed;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Distance relative to the lap.
        /// </summary>
        public float LapDistance
        {
            get
            {
                // Negative rider distances are clamped to 0, so the video is never driven before
                // its start.
                if (Rider != null)
                    return (float)Math.Max(0, Rider.LapDistance);
                else
                    return 0;
            }
        }

        /// <summary>
        /// Distance relative to the whole route (all laps).
        /// </summary>
        public float RouteDistance
        {
            get
            {
                if (Rider != null)
                    return (float)Math.Max(0, Rider.RouteDistance);
                else
                    return 0;
            }
        }

        /// <summary>
        /// True if the video is prepared for play.
        /// </summary>
        public bool Prepared
        {
            get
            {
                return VideoPlayer.Initialized;
            }
        }

        public VideoSource VideoSource { get; private set; }

        private void Update()
        {
            if (VideoPlayerControl != null)
                VideoPlayerControl.UpdatePlayer();
        }

        public void SetVideoPoints(IList<RouteVideoPointData> videoPoints)
        {
            // Select is lazy, so the points are read when VideoPointsSync enumerates them.
            // videoPoints must not be null.
            var points = videoPoints.Select(x => new VideoPoint()
            {
                Distance = (float)x.Distance,
                Time = (float)x.VideoTime
            });

            // Every video is synced as if it ran at 29.97 fps.
            float videoFramerate = 29.97f; /// unfortunately needed, but we are not able to determine the framerate from the player

            VideoPlayerControl.VideoSyncSource = new VideoPointsSync(points, videoFramerate);
        }

        public void SetVideoUrl(string videoUrl, VideoSource videoSource)
        {
            VideoPlayerControl.AllowUpdate = true;
            // Logs only the last 30 characters. For a 50-character URL, characters 20–49 are
            // logged; a shorter URL is logged whole. A null URL logs "...".
            loggingManager.SetUserMetadata("VideoUrl",  "..." + videoUrl?.Substring(Math.Max(0, videoUrl.Length - 30), Math.Min(videoUrl.Length, 30)));
            VideoPlayer.OpenVideo(videoUrl);
            VideoSource = videoSource;
        }

        public void SetMultiLap(int lapCount, double lapLength)
        {
            VideoPlayerControl.SetMultiLap(lapCount, lapLength);
        }

        public void Stop()
        {
            log.Info("Video stop");

            // Drops the points from SetVideoPoints; a following video needs them set again.
            VideoPlayerControl.VideoSyncSource = null;
            VideoPlayer.StopVideo();
            loggingManager.SetUserMetadata("VideoUrl", null);
        }
    }
}
