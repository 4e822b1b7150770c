/*
 * Contract for a frame-based video player that opens a URL, pauses, resumes, stops, changes
 * playback speed and seeks by frame, and exposes state flags and its renderer. SetPlaybackSpeed
 * and Seek return a bool, and Seek takes an optional force flag that defaults to false.
 */
using UnityEngine;

namespace PeldaRia.Video
{
    public interface IVideoPlayer
    {
        bool Initialized { get; }
        float CurrentFrame { get; }
        float FrameRate { get; }
        bool HasOpticalFlow { get; }
        float PlaybackSpeed { get; }
        bool IsPaused { get; }
        bool IsSeeking { get; }
        void OpenVideo(string videoUrl);
        void Resume();
        void Pause();
        void StopVideo();
        bool SetPlaybackSpeed(float playbackSpeed);
        bool Seek(long frame, bool force = false);
        Renderer VideoRenderer { get; }
    }
}
