/*
 * Plays a video through AVPro's MediaPlayer and feeds two render textures, plus a fractional frame
 * shift, to a frame-interpolation material on a child quad. The player raises no per-frame event
 * here, so LateUpdate polls the texture producer's frame count. When the count changes, the new
 * frame is copied into one of the two textures in turn. An accumulated shift, computed from
 * elapsed video time, drives blending between the two. Two flags track pausing: one set by Pause
 * and Resume, the other set when the playback speed is zero. LateUpdate reconciles the player's
 * paused state with both flags every frame.
 */
using System;
using UnityEngine;
using RenderHeads.Media.AVProVideo;
using PeldaRia.UI.Controller;

namespace PeldaRia.Video {
    public class AVProVideoPlayer : MonoBehaviourWithLog, IVideoPlayer {
        /// <summary>
        /// The only frame rate used, since VideoPrepareAction resets FrameRate to this value.
        /// </summary>
        private const float DefaultFps = 29.97f;

        private MediaPlayer videoPlayer;
        private Vector2Int videoResolution = Vector2Int.zero;
        private Vector2Int textureResolution = Vector2Int.zero;
        private int displacement;

        private bool interpolate;
        private bool useFlow;

        private RenderTexture currentTexture;
        private RenderTexture previousTexture;
        /// <summary>
        /// Set when the playback speed becomes zero; kept separate so Resume does not restart a
        /// video stopped by speed.
        /// </summary>
        private bool pausedByPlaybackSpeed;

        /// <summary>
        /// Starts true, so a newly opened video stays paused until Resume.
        /// </summary>
        private bool pausedByTrainingPause = true;
        private bool switchBuffer = true;
        /// <summary>
        /// False after a frame drawn without interpolation, so the next new frame fills both
        /// textures instead of blending against a stale one.
        /// </summary>
        private bool canSwitchBuffer = true;

        /// <summary>
        /// Throttles accepted speed changes to one per second.
        /// </summary>
        private DateTime lastPlaybackSpeedChange = DateTime.MinValue;
        /// <summary>
        /// Compared each LateUpdate to detect that the producer delivered a new frame.
        /// </summary>
        private int previousTextureFrameCount;
        private float previousVideoTimeMs;
        /// <summary>
        /// Fraction of the way from the previous frame to the current one, accumulated from elapsed
        /// video time.
        /// </summary>
        private float shift;

        public float FrameRate { get; private set; } = DefaultFps;

        struct ShaderID {
            public static int previousFrame = Shader.PropertyToID("_PreviousFrame");
            public static int currentFrame = Shader.PropertyToID("_CurrentFrame");
            public static int displacement = Shader.PropertyToID("_MaxDisplacement");
            public static int shift = Shader.PropertyToID("_Shift");
            public static int flip = Shader.PropertyToID("_Flip");
            public static int videoResolution = Shader.PropertyToID("_VideoResolution");
            public static int textureResolution = Shader.PropertyToID("_TextureResolution");
            public static int screenResolution = Shader.PropertyToID("_ScreenResolution");
        }

        struct ShaderKeyword {
            public static string interpolate = "INTERPOLATE";
            public static string useFlow = "USE_FLOW";
        }

        /// <summary>
        /// Auto-open is disabled, so only OpenVideo loads media. The quad gets its own material
        /// instance, which OnDestroy destroys.
        /// </summary>
        private void Awake() {
            videoPlayer = gameObject.AddComponent<MediaPlayer>();
            videoPlayer.m_AutoOpen = false;
            videoPlayer.PlatformOptionsIOS.useYpCbCr420Textures = false;
            videoPlayer.PlatformOptionsTVOS.useYpCbCr420Textures = false;
            videoPlayer.PlatformOptionsAndroid.videoApi = RenderHeads.Media.AVProVideo.Android.VideoApi.MediaPlayer;
            videoPlayer.PlatformOptionsAndroid.preferSoftwareDecoder = true;
            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            go.name = "VideoMesh";
            go.layer = 9;
            Destroy(go.GetComponent<MeshCollider>());
            VideoRenderer = go.GetComponent<MeshRenderer>();
            go.transform.parent = transform;
            VideoRenderer.material = new Material(Shader.Find("Sydenor/FrameInterpolation"));
        }

        void OnDisable() {
            ReleaseRenderTextures();
        }

        private void OnDestroy() {
            Destroy(VideoRenderer.material);
        }

        public bool Initialized {
            get {
                return currentTexture != null && previousTexture != null;
            }
        }

        /// <summary>
        /// Returns 0 before initialization. Otherwise it converts the current time to frames; for
        /// example, 2000 ms at 29.97 fps gives 59.94.
        /// </summary>
        public float CurrentFrame {
            get {
                if (!Initialized)
                    return 0;
                return videoPlayer.Control.GetCurrentTimeMs() / 1000f * FrameRate;
            }
        }

        public bool HasOpticalFlow { get; private set; }

        public float PlaybackSpeed {
            get {
                return videoPlayer.Control.GetPlaybackRate();
            }
        }

        public Renderer VideoRenderer { get; private set; }

        /// <summary>
        /// Reflects only Pause and Resume, not a pause caused by speed zero.
        /// </summary>
        public bool IsPaused => pausedByTrainingPause;

        public bool IsSeeking => videoPlayer.Control.IsSeeking();

        private bool Interpolate {
            get {
                return interpolate;
            }

            set {
                if (interpolate == value)
                    return;
                interpolate = value;
                SetShaderKeywords();
            }
        }

        private bool UseFlow {
            get {
                return useFlow;
            }

            set {
                if (useFlow == value)
                    return;
                useFlow = value;
                SetShaderKeywords();
            }
        }

        public void OpenVideo(string videoUrl) {
            StopVideo();
            log.Info("AVProVideoPlayer opening url:" + videoUrl);
            videoPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, videoUrl, true);
        }

        /// <summary>
        /// LateUpdate keeps re-pausing the player while this flag is set.
        /// </summary>
        public void Pause() {
            log.Info("AVProVideoPlayer Pause");
            videoPlayer.Pause();
            pausedByTrainingPause = true;
        }

        /// <summary>
        /// If speed zero paused the video, only the flag is cleared; playback restarts when a
        /// positive speed is set.
        /// </summary>
        public void Resume() {
            log.Info("AVProVideoPlayer Resume");
            if (!pausedByPlaybackSpeed)
                videoPlayer.Play();
            pausedByTrainingPause = false;
        }

        /// <summary>
        /// Closing the media and releasing the textures makes the next opened video go through
        /// Initialize again.
        /// </summary>
        public void StopVideo() {
            videoPlayer.Stop();
            videoPlayer.CloseVideo();
            ReleaseRenderTextures();
        }

        /// <summary>
        /// Rejected while seeking, while paused, or within a second of the last accepted change. A
        /// speed of 0 pauses through pausedByPlaybackSpeed, and a positive speed undoes that pause
        /// unless Pause is also active. The rate is passed to the player in every accepted case.
        /// </summary>
        public bool SetPlaybackSpeed(float playbackSpeed) {
            if (IsSeeking || IsPaused)
                return false;
            var diff = DateTime.UtcNow.Subtract(lastPlaybackSpeedChange);
            if (diff.TotalSeconds < 1)
                return false;

            if (playbackSpeed == 0 && !pausedByPlaybackSpeed) {
                pausedByPlaybackSpeed = true;
                videoPlayer.Pause();
            } else if (playbackSpeed > 0 && pausedByPlaybackSpeed) {
                pausedByPlaybackSpeed = false;
                if (!pausedByTrainingPause)
                    videoPlayer.Play();
            }

            videoPlayer.Control.SetPlaybackRate(playbackSpeed);
            lastPlaybackSpeedChange = DateTime.UtcNow;
            return true;
        }

        /// <summary>
        /// Converts the frame to milliseconds; for example, frame 90 at 29.97 fps is about 3003 ms.
        /// force bypasses only the in-progress-seek check.
        /// </summary>
        public bool Seek(long frame, bool force = false) {
            if (!Initialized)
                return false;
            if (IsSeeking && !force)
                return false;
            log.Info($"Request seek to frame = {frame} time = {TimeSpan.FromSeconds(frame / FrameRate)}");
            videoPlayer.Control.Seek(frame / FrameRate * 1000);
            return true;
        }

        /// <summary>
        /// Waits until the producer has a texture. Both textures are created at that size and
        /// seeded with the first frame. SetShaderKeywords is called directly because the property
        /// setters skip unchanged values, and textureResolution is only now known. The vertical
        /// flip flag is taken from the producer.
        /// </summary>
        private void Initialize() {
            if (Initialized)
                return;
            if (videoPlayer.TextureProducer == null)
                return;
            var videoTexture = videoPlayer.TextureProducer.GetTexture();
            if (!videoTexture)
                return;
            currentTexture = new RenderTexture(videoTexture.width, videoTexture.height, 0, RenderTextureFormat.ARGB32) {
                antiAliasing = 1,
                autoGenerateMips = false,
                useMipMap = false
            };
            previousTexture = new RenderTexture(videoTexture.width, videoTexture.height, 0, RenderTextureFormat.ARGB32) {
                antiAliasing = 1,
                autoGenerateMips = false,
                useMipMap = false
            };
            currentTexture.Create();
            previousTexture.Create();
            textureResolution = new Vector2Int(videoTexture.width, videoTexture.height);
            Graphics.Blit(videoTexture, currentTexture);
            Graphics.Blit(videoTexture, previousTexture);
            VideoRenderer.material.SetTexture(ShaderID.previousFrame, currentTexture);
            VideoRenderer.material.SetTexture(ShaderID.currentFrame, currentTexture);
            VideoPrepareAction();
            SetShaderKeywords();

            VideoRenderer.material.SetVector(ShaderID.textureResolution, new Vector2(videoTexture.width, videoTexture.height));
            VideoRenderer.material.SetVector(ShaderID.videoResolution, new Vector2(videoResolution.x, videoResolution.y));
            VideoRenderer.material.SetVector(ShaderID.screenResolution, new Vector2(Screen.width, Screen.height));
            VideoRenderer.material.SetInt(ShaderID.displacement, displacement);
            int flip = videoPlayer.TextureProducer.RequiresVerticalFlip() ? 1 : 0;
            VideoRenderer.material.SetInt(ShaderID.flip, flip);
        }

        /// <summary>
        /// Initialization and rendering never happen in the same frame; nothing is drawn until the
        /// producer returns a texture.
        /// </summary>
        void LateUpdate() {
            if (!Initialized) {
                Initialize();
                return;
            }
            var videoTexture = videoPlayer.TextureProducer.GetTexture();
            if (!videoTexture)
                return;
            var textureFrameCount = videoPlayer.TextureProducer.GetTextureFrameCount();
            // Example at 29.97 fps and half speed with a 60 Hz render loop: video time advances
            // about 8.3 ms per call, so shiftPerFrame is about 0.25. When a new frame arrives, the
            // whole part of shift is dropped; a remainder of 0.6 is then cut by two steps, leaving
            // 0.1.
            if (Interpolate && PlaybackSpeed < 1) {
                UseFlow = videoResolution != textureResolution;
                var shiftPerFrame = (videoPlayer.Control.GetCurrentTimeMs() - previousVideoTimeMs) / 1000f * FrameRate;
                shift += shiftPerFrame;
                if (textureFrameCount != previousTextureFrameCount) {
                    shift = shift - (int)shift;
                    if (shift > shiftPerFrame) {
                        int skipedFrames = (int)(shift / shiftPerFrame);
                        shift -= skipedFrames * shiftPerFrame;
                    }
                    // The newly toggled texture receives the frame and is bound as current, and
                    // the other keeps the prior frame. After a non-interpolated stretch, both
                    // textures get the frame instead.
                    if (canSwitchBuffer) {
                        switchBuffer = !switchBuffer;
                        Graphics.Blit(videoTexture, switchBuffer ? previousTexture : currentTexture);
                    } else {
                        Graphics.Blit(videoTexture, currentTexture);
                        Graphics.Blit(videoTexture, previousTexture);
                    }
                    VideoRenderer.material.SetTexture(ShaderID.currentFrame, switchBuffer ? previousTexture : currentTexture);
                    VideoRenderer.material.SetTexture(ShaderID.previousFrame, switchBuffer ? currentTexture : previousTexture);
                    CheckAndPauseByPlaybackSpeed();
                }
                VideoRenderer.material.SetFloat(ShaderID.shift, Mathf.Clamp01(shift));
                canSwitchBuffer = true;
            } else {
                // Without interpolation, only currentTexture is refreshed and bound to both slots.
                UseFlow = false;
                Graphics.Blit(videoTexture, currentTexture);
                VideoRenderer.material.SetTexture(ShaderID.previousFrame, currentTexture);
                VideoRenderer.material.SetTexture(ShaderID.currentFrame, currentTexture);
                canSwitchBuffer = false;
            }
            previousTextureFrameCount = textureFrameCount;
            previousVideoTimeMs = videoPlayer.Control.GetCurrentTimeMs();

            // Plays only when neither pause source is active, and pauses whenever either one is.
            if (!pausedByTrainingPause && videoPlayer.Control.IsPaused() && !pausedByPlaybackSpeed)
                videoPlayer.Play();
            if (pausedByTrainingPause || pausedByPlaybackSpeed) {
                if (!videoPlayer.Control.IsPaused())
                    videoPlayer.Pause();
            }
        }

        /// <summary>
        /// Catches a rate that reached zero without SetPlaybackSpeed, so the speed-pause flag
        /// matches the player.
        /// </summary>
        private void CheckAndPauseByPlaybackSpeed() {
            if (videoPlayer.Control.GetPlaybackRate() == 0 && !pausedByPlaybackSpeed) {
                pausedByPlaybackSpeed = true;
                videoPlayer.Pause();
            }
        }
        

        /// <summary>
        /// Four recognised decoded widths map to a smaller content resolution and a displacement,
        /// and they mark the video as carrying optical flow; any other width uses the decoded size,
        /// so USE_FLOW stays off. Playback is started and then paused at once if Pause is active.
        /// </summary>
        private void VideoPrepareAction() {
            FrameRate = DefaultFps;
            videoPlayer.Control.SetTextureProperties(FilterMode.Bilinear, TextureWrapMode.Clamp);

            if (videoPlayer.Info.GetVideoWidth() == 1688) {
                videoResolution = new Vector2Int(1280, 720);
                displacement = 40;
                HasOpticalFlow = true;
            } else if (videoPlayer.Info.GetVideoWidth() == 2528) {
                videoResolution = new Vector2Int(1920, 1080);
                displacement = 64;
                HasOpticalFlow = true;
            } else if (videoPlayer.Info.GetVideoWidth() == 3372) {
                videoResolution = new Vector2Int(2560, 1440);
                displacement = 128;
                HasOpticalFlow = true;
            } else if (videoPlayer.Info.GetVideoWidth() == 1264) {
                videoResolution = new Vector2Int(960, 540);
                HasOpticalFlow = true;
                displacement = 32;
            } else {
                videoResolution = new Vector2Int(videoPlayer.Info.GetVideoWidth(), videoPlayer.Info.GetVideoHeight());
                HasOpticalFlow = false;
            }
            Interpolate = UseFlow = HasOpticalFlow;
            log.Info($"Video prepared fps:{FrameRate} width:{videoResolution.x} height:{videoResolution.y} opticalflow:{HasOpticalFlow} displacement:{displacement}");
            videoPlayer.Play();
            if (pausedByTrainingPause)
                videoPlayer.Pause();
        }

        /// <summary>
        /// Nulling the fields is what makes Initialized false.
        /// </summary>
        void ReleaseRenderTextures() {
            if (currentTexture != null) {
                currentTexture.Release();
                currentTexture = null;
            }
            if (previousTexture != null) {
                previousTexture.Release();
                previousTexture = null;
            }
        }

        /// <summary>
        /// USE_FLOW needs both the flag and a content size that differs from the texture size.
        /// </summary>
        private void SetShaderKeywords() {
            if (Interpolate)
                VideoRenderer.material.EnableKeyword(ShaderKeyword.interpolate);
            else
                VideoRenderer.material.DisableKeyword(ShaderKeyword.interpolate);
            if (UseFlow && (videoResolution != textureResolution))
                VideoRenderer.material.EnableKeyword(ShaderKeyword.useFlow);
            else
                VideoRenderer.material.DisableKeyword(ShaderKeyword.useFlow);
        }
    }
}
