// Stand-in for RenderHeads' AVPro Video MediaPlayer (the 1.x API: Control, Info, TextureProducer, Events, platform options).
// Nothing is decoded. It keeps what it is told (path, playing or paused, rate, seek time), and reports what a player would:
// the frame after a video is opened: MetaDataReady, ReadyToPlay, Started (if asked to play), FirstFrameReady;
// a seek: StartedSeeking at once, FinishedSeeking the next frame. While playing, its time advances in Update by the
// frame time times the rate. Its texture is a blank one of the video's size (HostVideoSize). A local file that does
// not exist fails to open (an Error event, no texture).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public static class Android
    {
        public enum VideoApi { MediaPlayer, ExoPlayer }
    }

    public class OptionsApple
    {
        public bool useYpCbCr420Textures = true;
    }

    public sealed class OptionsIOS : OptionsApple
    {
    }

    public sealed class OptionsTVOS : OptionsApple
    {
    }

    public sealed class OptionsAndroid
    {
        public Android.VideoApi videoApi = Android.VideoApi.ExoPlayer;
        public bool preferSoftwareDecoder;
    }

    public enum ErrorCode { None, LoadFailed, DecodeFailed }

    public interface IMediaControl
    {
        bool IsPlaying();
        bool IsPaused();
        bool IsSeeking();
        float GetCurrentTimeMs();
        void Seek(float timeMs);
        float GetPlaybackRate();
        void SetPlaybackRate(float rate);
        void SetTextureProperties(FilterMode filterMode, TextureWrapMode wrapMode);
    }

    public interface IMediaInfo
    {
        int GetVideoWidth();
        int GetVideoHeight();
    }

    public interface IMediaProducer
    {
        Texture GetTexture();
        int GetTextureFrameCount();
        bool RequiresVerticalFlip();
    }

    public class MediaPlayerEvent
    {
        public enum EventType { MetaDataReady, ReadyToPlay, Started, FirstFrameReady, FinishedPlaying, Closing, Error, StartedSeeking, FinishedSeeking }

        readonly List<Action<MediaPlayer, EventType, ErrorCode>> listeners = new List<Action<MediaPlayer, EventType, ErrorCode>>();

        public void AddListener(Action<MediaPlayer, EventType, ErrorCode> call) => listeners.Add(call);
        public void RemoveListener(Action<MediaPlayer, EventType, ErrorCode> call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke(MediaPlayer player, EventType type, ErrorCode error)
        {
            foreach (var l in listeners.ToArray()) l(player, type, error);
        }
    }

    public class MediaPlayer : MonoBehaviour
    {
        public enum FileLocation { AbsolutePathOrURL, RelativeToProjectFolder, RelativeToStreamingAssetsFolder, RelativeToDataFolder, RelativeToPeristentDataFolder }

        // The size the host says the opened videos have (the player cannot read it from the file).
        public static Vector2Int HostVideoSize { get; set; } = new Vector2Int(1920, 1080);

        /// <summary>
        /// Frame counts advance whenever playback time crosses a thirtieth of a second, whatever
        /// the video's own frame rate; AVPro counts the frames it has actually decoded.
        /// </summary>
        const float FrameRate = 30f;

        public bool m_AutoOpen = true;
        public bool m_AutoStart = true;
        public FileLocation m_VideoLocation = FileLocation.AbsolutePathOrURL;
        public string m_VideoPath;

        /// <summary>
        /// These platform options are only stored and nothing here reads them, whereas AVPro
        /// applies them when it opens a video on that platform.
        /// </summary>
        public OptionsIOS PlatformOptionsIOS { get; } = new OptionsIOS();
        public OptionsTVOS PlatformOptionsTVOS { get; } = new OptionsTVOS();
        public OptionsAndroid PlatformOptionsAndroid { get; } = new OptionsAndroid();
        public MediaPlayerEvent Events { get; } = new MediaPlayerEvent();

        public IMediaControl Control => state;
        public IMediaInfo Info => state;
        public IMediaProducer TextureProducer => state;

        readonly State state;

        public MediaPlayer() { state = new State(this); }

        void Start()
        {
            if (m_AutoOpen && !string.IsNullOrEmpty(m_VideoPath)) OpenVideoFromFile(m_VideoLocation, m_VideoPath, m_AutoStart);
        }

        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            CloseVideo();
            m_VideoLocation = location;
            m_VideoPath = path;
            m_AutoStart = autoPlay;
            if (string.IsNullOrEmpty(path)) return false;
            string full = Resolve(location, path);
            bool isUrl = full.Contains("://") && !full.StartsWith("file://", StringComparison.OrdinalIgnoreCase);
            if (!isUrl && !File.Exists(full.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(full).LocalPath : full))
            {
                Events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
                return false;
            }
            state.Opening = true;
            return true;
        }

        static string Resolve(FileLocation location, string path)
        {
            switch (location)
            {
                case FileLocation.RelativeToProjectFolder: return Path.Combine(Path.GetDirectoryName(Application.dataPath) ?? "", path);
                case FileLocation.RelativeToStreamingAssetsFolder: return Path.Combine(Application.streamingAssetsPath, path);
                case FileLocation.RelativeToDataFolder: return Path.Combine(Application.dataPath, path);
                case FileLocation.RelativeToPeristentDataFolder: return Path.Combine(Application.persistentDataPath, path);
                default: return path;
            }
        }

        public void CloseVideo()
        {
            if (state.Opening || state.Ready) Events.Invoke(this, MediaPlayerEvent.EventType.Closing, ErrorCode.None);
            if (state.Texture != null) state.Texture.Release();
            state.Reset();
        }

        public void Play()
        {
            if (!state.Ready)
            {
                m_AutoStart = true;
                return;
            }
            if (state.Playing) return;
            state.Playing = true;
            if (!state.StartedOnce)
            {
                state.StartedOnce = true;
                Events.Invoke(this, MediaPlayerEvent.EventType.Started, ErrorCode.None);
            }
        }

        public void Pause()
        {
            if (!state.Ready) m_AutoStart = false;
            state.Playing = false;
        }

        public void Stop() => Pause();

        void Update()
        {
            if (state.Opening)
            {
                state.Opening = false;
                state.Ready = true;
                state.Size = HostVideoSize;
                Events.Invoke(this, MediaPlayerEvent.EventType.MetaDataReady, ErrorCode.None);
                Events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
                if (m_AutoStart) Play();
                state.Texture = new RenderTexture(state.Size.x, state.Size.y, 0) { name = "AVPro Video", filterMode = state.Filter, wrapMode = state.Wrap };
                state.Texture.Create();
                state.FrameCount = 1;
                Events.Invoke(this, MediaPlayerEvent.EventType.FirstFrameReady, ErrorCode.None);
                return;
            }
            if (!state.Ready) return;
            if (state.Seeking)
            {
                state.Seeking = false;
                state.TimeMs = state.SeekTargetMs;
                state.FrameCount++;
                Events.Invoke(this, MediaPlayerEvent.EventType.FinishedSeeking, ErrorCode.None);
            }
            else if (state.Playing && state.Rate != 0f)
            {
                int frame = (int)(state.TimeMs / 1000f * FrameRate);
                // No duration is known, so time keeps growing and FinishedPlaying is never sent,
                // unlike AVPro, which raises it at the end of the media.
                state.TimeMs = Mathf.Max(0f, state.TimeMs + Time.deltaTime * state.Rate * 1000f);
                if ((int)(state.TimeMs / 1000f * FrameRate) != frame) state.FrameCount++;
            }
        }

        void OnDestroy() => CloseVideo();

        sealed class State : IMediaControl, IMediaInfo, IMediaProducer
        {
            readonly MediaPlayer owner;
            public bool Opening, Ready, Playing, StartedOnce, Seeking;
            public float TimeMs, SeekTargetMs, Rate = 1f;
            public int FrameCount;
            public Vector2Int Size;
            public RenderTexture Texture;
            public FilterMode Filter = FilterMode.Bilinear;
            public TextureWrapMode Wrap = TextureWrapMode.Clamp;

            public State(MediaPlayer owner) { this.owner = owner; }

            public void Reset()
            {
                Opening = Ready = Playing = StartedOnce = Seeking = false;
                TimeMs = SeekTargetMs = 0f;
                FrameCount = 0;
                Size = Vector2Int.zero;
                Texture = null;
            }

            public bool IsPlaying() => Playing;
            public bool IsPaused() => !Playing;
            public bool IsSeeking() => Seeking;
            public float GetCurrentTimeMs() => TimeMs;
            public float GetPlaybackRate() => Rate;
            public void SetPlaybackRate(float rate) => Rate = rate;

            public void Seek(float timeMs)
            {
                if (!Ready) return;
                SeekTargetMs = Mathf.Max(0f, timeMs);
                Seeking = true;
                owner.Events.Invoke(owner, MediaPlayerEvent.EventType.StartedSeeking, ErrorCode.None);
            }

            public void SetTextureProperties(FilterMode filterMode, TextureWrapMode wrapMode)
            {
                Filter = filterMode;
                Wrap = wrapMode;
                if (Texture != null)
                {
                    Texture.filterMode = filterMode;
                    Texture.wrapMode = wrapMode;
                }
            }

            public int GetVideoWidth() => Size.x;
            public int GetVideoHeight() => Size.y;
            public Texture GetTexture() => Texture;
            public int GetTextureFrameCount() => FrameCount;
            public bool RequiresVerticalFlip() => false;
        }
    }
}
