/*
 * Converts between distance along a route and video frame, using a table of (distance, time)
 * points sorted by distance. Lookups binary-search the relevant array and interpolate linearly
 * between the two neighbouring points. Time is multiplied by fps to get frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PeldaRia.Logging;

namespace PeldaRia.Video
{
    public class VideoPointsSync : IVideoSync
    {
        private const float DefaultFps = 29.97f;

        protected float[] videoDistances;
        protected float[] videoTimes;
        protected float fps;

        public int Count => videoDistances.Length;

        public float LastVideoFrame => videoTimes[videoTimes.Length - 1] * fps;

        /// <summary>
        /// Needs at least one point, because points[0] is read. The time search also needs times
        /// that rise with distance after sorting.
        /// </summary>
        public VideoPointsSync(IEnumerable<VideoPoint> videoPoints, float fps = DefaultFps)
        {
            var points = videoPoints.ToList();

            // distances must be sorted asc
            points.Sort((x, y) => x.Distance.CompareTo(y.Distance));
            var firstPt = points[0];
            for (int i = 1; i < points.Count; i++)
            {
                var nextPoint = points[i];
                if (nextPoint.Distance == firstPt.Distance)
                {
                    // Of several points with equal distance, only one is kept. Which one is not
                    // defined, because List.Sort is not stable.
                    points.RemoveAt(i); //duplicates not allowed
                    i--;
                }
                else
                {
                    firstPt = nextPoint;
                }
            }

            videoDistances = points.Select(x => x.Distance).ToArray();
            videoTimes = points.Select(x => x.Time).ToArray();

            this.fps = fps;
        }

        /// <summary>
        /// Returns distance per second for the segment ending at point i. With distances
        /// [0,100,200], 150 gives i=2, and an exact 100 gives i=1, the segment 0..100. Distance 0
        /// gives i=0, so speed 0.
        /// </summary>
        public float GetVideoSpeedAtDistance(float distance)
        {
            var i = IndexOfVideoPointForDistance(distance);
            if (i == 0) return 0; // 0 speed before
            if (i == Count) return 0; //0 speed after
            return (videoDistances[i] - videoDistances[i - 1]) / (videoTimes[i] - videoTimes[i - 1]);
        }

        /// <summary>
        /// Returns the index of an exact match, or the index of the first larger element. That
        /// index is Count when the distance lies past the end.
        /// </summary>
        public int IndexOfVideoPointForDistance(float distance)
        {
            var i = Array.BinarySearch(videoDistances, distance);
            if (i < 0)
            {
                return ~i;
            }
            return i;
        }

        public int IndexOfVideoPointForTime(float time)
        {
            var i = Array.BinarySearch(videoTimes, time);
            if (i < 0)
            {
                return ~i;
            }
            return i;
        }

        /// <summary>
        /// Clamps to the first or last frame outside the table. For distances [0,100], times [0,10]
        /// and fps 30, distance 50 gives factor 0.5, time 5 and frame 150.
        /// </summary>
        public float GetVideoFrameAtDistance(float distance)
        {
            var i = IndexOfVideoPointForDistance(distance);
            if (i == 0) return videoTimes[0] * fps;
            if (i == Count) return videoTimes[Count - 1] * fps;
            var distanceLerpFactor = Mathf.InverseLerp(videoDistances[i - 1], videoDistances[i], distance);
            var time = Mathf.Lerp(videoTimes[i - 1], videoTimes[i], distanceLerpFactor);
            var frame = time * fps;
            return frame;
        }

        /// <summary>
        /// This is the inverse of GetVideoFrameAtDistance and is clamped the same way.
        /// </summary>
        public float GetDistanceForVideoFrame(float frame)
        {
            var time = frame / fps;
            var i = IndexOfVideoPointForTime(time);
            if (i == 0) return videoDistances[0];
            if (i == Count) return videoDistances[Count - 1];
            var timeLerpFactor = Mathf.InverseLerp(videoTimes[i - 1], videoTimes[i], time);
            var distance = Mathf.Lerp(videoDistances[i - 1], videoDistances[i], timeLerpFactor);
            return distance;
        }

        /// <summary>
        /// Equal frames would divide by zero, so they fall back to the speed at that point.
        /// Otherwise the result is the distance covered times fps divided by the frame span, which
        /// is distance per second.
        /// </summary>
        public float AverageVideoSpeed(float startFrame, float endFrame)
        {
            if (startFrame == endFrame) return GetVideoSpeedAtDistance(GetDistanceForVideoFrame(startFrame));
            return (float)((double)(GetDistanceForVideoFrame(endFrame) - GetDistanceForVideoFrame(startFrame)) * (double)(fps / (endFrame - startFrame)));
        }

    }
}
