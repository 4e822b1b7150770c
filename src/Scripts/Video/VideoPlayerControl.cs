using System;
using System.Linq;
using PeldaRia.Logging;
using UnityEngine;

namespace PeldaRia.Video
{
    public class VideoPlayerControl
    {
        /// <summary>
        /// The minimum number of seconds between playback speed changes.
        /// </summary>
        private const float MinVideoPlaybackSpeedChangeInterval = 0.2f;
        private const float MaxPlaybackSpeed = 1.5f;
        /// <summary>
        /// Beyond this distance error the player seeks instead of adjusting its speed.
        /// </summary>
        private const float MaxCameraDistanceError = 200;

        public bool AllowUpdate { get; set; } = true;

        public IDistanceSource RiderDistance { get; set; } = null;
        public IVideoPlayer VideoPlayer { get; set; } = null;
        public ISpeedSource RiderSpeed { get; set; } = null;
        public IVideoSync VideoSyncSource { get; set; } = null;

        /// <summary>
        /// positive: video camera ahead of rider position in distance.
        /// negative: video camera behind of rider position in distance.
        /// </summary>
        public int VideoFrameOffset { get; set; }

        /// <summary>
        /// <para>positive: video camera behind rider.</para>
        /// <para>negative: video camera ahead of rider.</para>
        /// </summary>
        public float CameraFollowDistance { get; set; }

        /// <summary>
        /// <para>distance - rider position</para>
        /// <para>positive: video camera behind rider.</para>
        /// <para>negative: video camera ahead of rider.</para>
        /// </summary>
        public float CameraDistanceError { get; private set; } = 0;

        public bool IsTimeFixed { get; private set; } = false;
        private float fixedTimeFrame;

        /// <summary>
        /// MinValue lets the first speed update run at once.
        /// </summary>
        private DateTime lastPlaybackSpeedChange = DateTime.MinValue;
        private DateTime fixedTimeSeekFinished = DateTime.MinValue;

        public bool IsMultilap => lapCount > 1;
        private int lapCount = 1;
        private double lapLength;

        /// <summary>
        /// Set the lap-length.
        /// </summary>
        /// <param name="lapCount">The total lap-count.</param>
        /// <param name="lapLength">The length of a single lap.</param>
        public void SetMultiLap(int lapCount, double lapLength)
        {
            // A lapCount above 1 enables wrapping the camera distance across the lap start.
            this.lapCount = lapCount;
            this.lapLength = lapLength;
        }

        /// <summary>
        /// Pause playback and seek to frame of distance. When fixed then playback speed is not updated. To unfixed use <see cref="UnFixTime"/>.
        /// </summary>
        /// <param name="distance">The rider distance.</param>
        public void FixTimeByDistance(float distance)
        {
            // Unlike UpdatePlayer, this does not check that the sources are set.
            FixTimeByFrame(VideoSyncSource.GetVideoFrameAtDistance(distance));
        }

        /// <summary>
        /// Pause playback and seek to frame. When fixed then playback speed is not updated. To unfixed use <see cref="UnFixTime"/>
        /// </summary>
        /// <param name="frame">The video frame.</param>
        public void FixTimeByFrame(float frame)
        {
            IsTimeFixed = true;
            fixedTimeFrame = frame;

            // Cleared so that UpdateVideoPlaybackSpeed records when this new seek completes.
            fixedTimeSeekFinished = DateTime.MinValue;
            if (VideoPlayer.IsPaused) VideoPlayer.Resume();
            // The player crawls forward at 0.25 after the seek. UpdateVideoPlaybackSpeed pauses it
            // once CurrentFrame passes fixedTimeFrame.
            VideoPlayer.SetPlaybackSpeed(0.25f);
            VideoPlayer.Seek((long)frame, true);
        }

        /// <summary>
        /// Unset <see cref="FixTimeByDistance"/> and <see cref="FixTimeByFrame"/>. Skip video and resume playback after property updated.
        /// </summary>
        public void UnFixTime()
        {
            IsTimeFixed = false;

            // calculate playback speed from current position and rider pace
            var frame = VideoSyncSource.GetVideoFrameAtDistance(RiderDistance.LapDistance);
            // Passing the same frame twice gives the instantaneous video speed at that point.
            var averagePlaybackSpeed = VideoSyncSource.AverageVideoSpeed(frame, frame);
            // For example, a rider at 8 per second over footage moving 10 per second gives 0.8. A
            // video speed of 0 gives playback speed 0.
            var playbackSpeed = averagePlaybackSpeed != 0 ? RiderSpeed.Speed / averagePlaybackSpeed : 0;

            if (VideoPlayer.IsPaused) VideoPlayer.Resume();
            VideoPlayer.SetPlaybackSpeed(playbackSpeed);
            // Stamping the time holds off regular speed updates for
            // MinVideoPlaybackSpeedChangeInterval.
            lastPlaybackSpeedChange = DateTime.UtcNow;
            VideoPlayer.Seek((long)frame, true);
        }

        public void UpdatePlayer()
        {
            // All four sources must be set, otherwise nothing happens.
            if (VideoPlayer == null || VideoSyncSource == null || RiderDistance == null || RiderSpeed == null) return;

            if (AllowUpdate) UpdateVideoPlaybackSpeed();
        }

        private void SkipVideoToDistance(float distance)
        {
            var frame = VideoSyncSource.GetVideoFrameAtDistance(distance);
            SkipVideoToFrame((long)frame);
        }

        private void SkipVideoToFrame(long frame)
        {
            VideoPlayer.Seek(frame, false);
        }

        private void UpdateVideoPlaybackSpeed()
        {
            if (IsTimeFixed)
            {
                if (VideoPlayer.IsSeeking) return;

                if (fixedTimeSeekFinished == DateTime.MinValue)
                    fixedTimeSeekFinished = DateTime.UtcNow;

                // After the seek finishes, this waits 0.25 s before checking whether to pause.
                if (DateTime.UtcNow.Subtract(fixedTimeSeekFinished).TotalSeconds < 0.25) return;
                // The player pauses only once it is past the target, so the frame shown is at or
                // just after fixedTimeFrame.
                if (VideoPlayer.CurrentFrame > fixedTimeFrame) VideoPlayer.Pause();

                return;
            }

            var riderFrame = VideoSyncSource.GetVideoFrameAtDistance(RiderDistance.LapDistance);

            var cameraDistance = RiderDistance.LapDistance - CameraFollowDistance;
            // In later laps, a camera behind the lap start wraps into the previous lap. For
            // example, lap 1000, lap distance 30 and follow 50 give -20 + 1000 = 980.
            if (IsMultilap && RiderDistance.RouteDistance > RiderDistance.LapDistance && cameraDistance < 0) cameraDistance += (float)lapLength;
            // On the first lap a camera behind the start is held at 0.
            cameraDistance = Math.Max(0, cameraDistance);

            // VideoFrameOffset is removed so that the video frame maps to the camera's distance.
            var currentDistance = VideoSyncSource.GetDistanceForVideoFrame(VideoPlayer.CurrentFrame - VideoFrameOffset);
            CameraDistanceError = cameraDistance - currentDistance;

            // For example, an error of 250 is over 200, so the player seeks instead of changing
            // speed.
            if (Math.Abs(CameraDistanceError) > MaxCameraDistanceError)
            {
                SkipVideoToDistance(cameraDistance);
                return;
            }

            var timeSinceLastSpeedChange = DateTime.UtcNow.Subtract(lastPlaybackSpeedChange).TotalSeconds;

            // A negative interval, for example after the clock is set back, does not block the
            // update.
            if (timeSinceLastSpeedChange >= 0 && timeSinceLastSpeedChange < MinVideoPlaybackSpeedChangeInterval) return;

            // Predictions look one second ahead.
            var targetDistanceDelta = 1;

            var targetDistance = cameraDistance + targetDistanceDelta * RiderSpeed.Speed;
            var actualFrame = VideoPlayer.CurrentFrame - VideoFrameOffset + targetDistanceDelta * VideoPlayer.PlaybackSpeed * VideoPlayer.FrameRate;
            var actualDistance = VideoSyncSource.GetDistanceForVideoFrame(actualFrame);
            var targetFrame = VideoSyncSource.GetVideoFrameAtDistance(RiderDistance.LapDistance + targetDistanceDelta * RiderSpeed.Speed);

            var distanceError = Math.Abs(targetDistance - actualDistance);
            var currentDistanceError = CameraDistanceError;

            // If the current speed already leads to a smaller error than now, it is kept.
            if (distanceError <= Math.Abs(currentDistanceError)) return;

            var averagePlaybackSpeed = VideoSyncSource.AverageVideoSpeed(riderFrame, targetFrame);
            var playbackSpeed = averagePlaybackSpeed != 0 ? RiderSpeed.Speed / averagePlaybackSpeed : 0;

            // Half the frame gap is turned into extra speed. For example, 30 frames behind at 30
            // fps adds 15/30 = 0.5.
            var frameAdjustment = (VideoSyncSource.GetVideoFrameAtDistance(cameraDistance) - (VideoPlayer.CurrentFrame - VideoFrameOffset)) / 2;

            playbackSpeed += frameAdjustment / VideoPlayer.FrameRate;
            // The clamp means the video never plays backwards or faster than 1.5.
            playbackSpeed = Mathf.Clamp(playbackSpeed, 0, MaxPlaybackSpeed);

            if (playbackSpeed == VideoPlayer.PlaybackSpeed) return;
            // The time is stamped only when the player accepts the new speed.
            if (VideoPlayer.SetPlaybackSpeed(playbackSpeed)) lastPlaybackSpeedChange = DateTime.UtcNow;
        }

        private static AiUnity.NLog.Core.NLogger log = PeldaRia.Logging.SydenorLogger.GetLogger();
    }
}
