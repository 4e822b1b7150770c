/*
 * Plays a video through Unity's VideoPlayer into two alternating render textures and feeds both,
 * with a fractional frame shift, to a frame-interpolation material on a child quad. Awake creates
 * the player and the quad. LateUpdate builds the textures once the player reports prepared, then
 * binds them to the material every frame. The frameReady handler swaps which texture the player
 * renders into and restores the requested pause state after a seek. Seeks are tracked with a flag
 * and the time of the last seek; a forced seek that arrives mid-seek is stored in forceSeekFrame
 * and replayed when the seek completes or times out.
 */
using System;
using UnityEngine;
using UnityEngine.Video;
using PeldaRia.UI.Controller;

namespace PeldaRia.Video {
    public class UnityVideoPlayer : MonoBehaviourWithLog, IVideoPlayer {
        /// <summary>
        /// Used until VideoPrepareAction reads the real rate from the player.
        /// </summary>
        private const float DefaultFps = 29.97f;

        private VideoPlayer videoPlayer;
        /// <summary>
        /// Content size derived from the decoded width in VideoPrepareAction; when it differs from
        /// textureResolution, the USE_FLOW keyword can be enabled.
        /// </summary>
        private Vector2Int videoResolution = Vector2Int.zero;
        private Vector2Int textureResolution = Vector2Int.zero;
        /// <summary>
        /// Sent to the shader as _MaxDisplacement; set only for the four recognised decoded widths.
        /// </summary>
        private int displacement;

        private bool interpolate;
        private bool useFlow;

        private RenderTexture currentTexture;
        private RenderTexture previousTexture;

        /// <summary>
        /// Starts true, so once frames settle after a seek the player is paused until Resume is
        /// called.
        /// </summary>
        private bool shouldBePaused = true;
        private bool switchBuffer;
        /// <summary>
        /// Index of the last frame delivered by frameReady; StopVideo sets it to -1.
        /// </summary>
        private long frameIndex;
        /// <summary>
        /// Counts frames received while not seeking. Seek resets it to 0, the first frame
        /// afterwards is copied into currentTexture, and from the third frame on the pause state is
        /// reapplied.
        /// </summary>
        private long afterSeekRecievedFrames;
        private bool seeking;
        /// <summary>
        /// -1 means no forced seek is queued.
        /// </summary>
        private long forceSeekFrame = -1;
        /// <summary>
        /// MinValue lets the first Seek pass the one-second throttle.
        /// </summary>
        private DateTime lastSeek = DateTime.MinValue;

        public float FrameRate { get; private set; } = DefaultFps;

        /// <summary>
        /// Cached shader property IDs, so the per-frame material updates avoid string lookups.
        /// </summary>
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
        /// Frame-ready events must be enabled because the double-buffer swap and the post-seek
        /// pause are driven by VideoPlayer_frameReady. The quad gets its own material instance,
        /// which OnDestroy destroys.
        /// </summary>
        private void Awake() {
            videoPlayer = gameObject.AddComponent<VideoPlayer>();
            videoPlayer.playOnAwake = false;
            videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
            videoPlayer.sendFrameReadyEvents = true;
            videoPlayer.frameReady += VideoPlayer_frameReady;
            videoPlayer.seekCompleted += VideoPlayer_seekCompleted;
            videoPlayer.errorReceived += VideoPlayer_errorReceived;
            videoPlayer.renderMode = VideoRenderMode.RenderTexture;

            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            go.name = "VideoMesh";
            go.layer = 9;
            Destroy(go.GetComponent<MeshCollider>());
            VideoRenderer = go.GetComponent<MeshRenderer>();
            go.transform.parent = transform;
            VideoRenderer.material = new Material(Shader.Find("Sydenor/FrameInterpolation"));
        }

        /// <summary>
        /// With the textures released, Initialized turns false and the next LateUpdate rebuilds
        /// them.
        /// </summary>
        void OnDisable() {
            ReleaseRenderTextrures();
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
        /// Falls back to the last delivered frame index when the clock is not running or runs more
        /// than two frames ahead. For example, at 30 fps with clockTime 2.0 s (frame 60) and
        /// frameIndex 55, Shift is 5, so 55 is returned.
        /// </summary>
        public float CurrentFrame {
            get {
                if (videoPlayer.clockTime <= 0 || this.Shift > 2) {
                    return frameIndex;
                } else {
                    return (float)videoPlayer.clockTime * this.FrameRate;
                }
            }
        }

        public bool HasOpticalFlow { get; private set; }
        public float PlaybackSpeed => videoPlayer.playbackSpeed;

        public Renderer VideoRenderer { get; private set; }

        public bool IsPaused => shouldBePaused;

        public bool IsSeeking => seeking;

        /// <summary>
        /// How many frames the playback clock is ahead of the last delivered frame. For example,
        /// 1.05 s at 30 fps gives 31.5; with frameIndex 31 the shift is 0.5.
        /// </summary>
        private float Shift {
            get {
                return (float)(videoPlayer.clockTime * this.FrameRate) - this.frameIndex;
            }
        }

        /// <summary>
        /// Keywords are recomputed only when the value actually changes.
        /// </summary>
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

        /// <summary>
        /// Only prepares the player; LateUpdate's Initialize waits for isPrepared before creating
        /// textures.
        /// </summary>
        public void OpenVideo(string videoUrl) {
            StopVideo();
            videoPlayer.url = videoUrl;
            videoPlayer.Prepare();
        }

        /// <summary>
        /// During a seek the player is left running; the flag alone is recorded, and frameReady
        /// pauses playback once frames settle.
        /// </summary>
        public void Pause() {
            if (!seeking)
                videoPlayer.Pause();
            shouldBePaused = true;
        }

        public void Resume() {
            videoPlayer.Play();
            shouldBePaused = false;
        }

        public void StopVideo() {
            videoPlayer.Stop();
            frameIndex = -1;
            ReleaseRenderTextrures();
        }

        /// <summary>
        /// Returns false when the speed is unchanged or a seek is running; Seek itself forces the
        /// speed back to 1.
        /// </summary>
        public bool SetPlaybackSpeed(float playbackSpeed) {
            if (videoPlayer.playbackSpeed == playbackSpeed || seeking)
                return false;
            videoPlayer.playbackSpeed = playbackSpeed;
            return true;
        }

        /// <summary>
        /// Non-forced requests made during a seek are dropped, while forced ones are stored for
        /// replay. Otherwise seeks are throttled to one per second. The player is started if
        /// paused, and the speed is set to 1 before the target frame is assigned.
        /// </summary>
        public bool Seek(long frame, bool force = false) {
            if (seeking) {
                if (force)
                    forceSeekFrame = frame;
                return false;
            }
            var diff = DateTime.UtcNow.Subtract(lastSeek);
            if (diff.TotalSeconds < 1)
                return false;
                
            afterSeekRecievedFrames = 0;
            videoPlayer.playbackSpeed = 1f;
            if (videoPlayer.isPaused)
                videoPlayer.Play();
            seeking = true;
            lastSeek = DateTime.UtcNow;
            log.Info($"Perform seek to frame = {frame} time = {TimeSpan.FromSeconds(frame / this.FrameRate)}");
            videoPlayer.frame = frame;
            return true;
        }

        /// <summary>
        /// Does nothing until the player is prepared. Both textures match the decoded size and have
        /// no anti-aliasing or mips. The player first renders into previousTexture with
        /// switchBuffer false. VideoPrepareAction must run before the uniforms are set, because it
        /// fills videoResolution and displacement.
        /// </summary>
        private void Initialize() {
            if (Initialized)
                return;
            if (!videoPlayer.isPrepared)
                return;
            int width = (int)videoPlayer.width;
            int height = (int)videoPlayer.height;
            currentTexture = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32) {
                antiAliasing = 1, 
                autoGenerateMips = false,
                useMipMap = false
            };
            previousTexture = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32)  {
                antiAliasing = 1,
                autoGenerateMips = false,
                useMipMap = false
            };
            currentTexture.Create();
            previousTexture.Create();
            videoPlayer.targetTexture = previousTexture;
            switchBuffer = false;
            textureResolution = new Vector2Int(width, height);
            VideoPrepareAction();
            VideoRenderer.material.SetVector(ShaderID.textureResolution, new Vector2(width, height));
            VideoRenderer.material.SetVector(ShaderID.videoResolution, new Vector2(videoResolution.x, videoResolution.y));
            VideoRenderer.material.SetVector(ShaderID.screenResolution, new Vector2(Screen.width, Screen.height));
            VideoRenderer.material.SetInt(ShaderID.displacement, displacement);
        }

        /// <summary>
        /// Initialization and rendering never happen in the same frame; the frame after the
        /// textures appear is the first one bound.
        /// </summary>
        void LateUpdate() {
            if (!Initialized) {
                Initialize();
                return;
            }

            // If seekCompleted has not arrived within two seconds, the seek is abandoned and any
            // queued forced seek is issued. lastSeek is more than a second old at that point, so
            // it passes the throttle.
            if (seeking) {
                var diff = DateTime.UtcNow.Subtract(lastSeek);
                if (diff.TotalSeconds > 2)  {
                    seeking = false;
                    if (forceSeekFrame >= 0) {
                        Seek(forceSeekFrame);
                        forceSeekFrame = -1;
                    }
                    log.Info("Seeking timeout...");
                }
            }

            var shift = this.Shift;
            // Blending is used only when the clock is less than two frames ahead and playback is
            // slower than normal; otherwise the flow keyword is turned off and the last shift
            // value stays on the material.
            if (Interpolate && shift < 2 && PlaybackSpeed < 1) {
                UseFlow = videoResolution != textureResolution;
                
                shift = Mathf.Clamp01(shift);
                VideoRenderer.material.SetFloat(ShaderID.shift, Mathf.Clamp01(shift));
            } else {
                UseFlow = false;
            }

            // The texture the player just finished rendering into is bound as the current frame,
            // and the other texture holds the frame before it. The first frameReady writes into
            // previousTexture and flips switchBuffer to true, so previousTexture becomes
            // _CurrentFrame.
            VideoRenderer.material.SetTexture(ShaderID.currentFrame, switchBuffer ? previousTexture : currentTexture);
            VideoRenderer.material.SetTexture(ShaderID.previousFrame, switchBuffer ? currentTexture : previousTexture);
        }

        /// <summary>
        /// Four recognised decoded widths map to a smaller content resolution and a displacement,
        /// and they mark the video as carrying optical flow. Any other width uses the decoded size
        /// as the content size, so USE_FLOW stays disabled. Playback starts here once preparation
        /// is done.
        /// </summary>
        private void VideoPrepareAction() {
            videoPlayer.controlledAudioTrackCount = 0;
            videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
            FrameRate = videoPlayer.frameRate;

            if (videoPlayer.width == 1688) {
                videoResolution = new Vector2Int(1280, 720);
                displacement = 40;
                HasOpticalFlow = true;
            } else if (videoPlayer.width == 2528) {
                videoResolution = new Vector2Int(1920, 1080);
                displacement = 64;
                HasOpticalFlow = true;
            } else if (videoPlayer.width == 3372) {
                videoResolution = new Vector2Int(2560, 1440);
                displacement = 128;
                HasOpticalFlow = true;
            } else if (videoPlayer.width == 1264) {
                videoResolution = new Vector2Int(960, 540);
                HasOpticalFlow = true;
                displacement = 32;
            } else {
                videoResolution = new Vector2Int((int)videoPlayer.width, (int)videoPlayer.height);
                HasOpticalFlow = false;
            }
            Interpolate = UseFlow = HasOpticalFlow;
            videoPlayer.Play();
        }

        /// <summary>
        /// Nulling the fields is what makes Initialized false.
        /// </summary>
        private void ReleaseRenderTextrures() {
            if (currentTexture != null)
            {
                currentTexture.Release();
                currentTexture = null;
            }
            if (previousTexture != null)
            {
                previousTexture.Release();
                previousTexture = null;
            }
        }
        /// <summary>
        /// USE_FLOW needs both the flag and a content size that differs from the texture size.
        /// </summary>
        private void SetShaderKeywords()
        {
            if (Interpolate)
                VideoRenderer.material.EnableKeyword(ShaderKeyword.interpolate);
            else
                VideoRenderer.material.DisableKeyword(ShaderKeyword.interpolate);
            if (UseFlow && (videoResolution != textureResolution))
                VideoRenderer.material.EnableKeyword(ShaderKeyword.useFlow);
            else
                VideoRenderer.material.DisableKeyword(ShaderKeyword.useFlow);
        }

        /// <summary>
        /// Ignored until the textures exist. The player is then pointed at the other texture and
        /// switchBuffer is toggled, so the two textures alternate as render targets. Once more than
        /// one frame has arrived after a seek, the player is paused or played to match
        /// shouldBePaused.
        /// </summary>
        private void VideoPlayer_frameReady(VideoPlayer source, long frameIdx) {
            if (!Initialized)
                return;
            frameIndex = frameIdx;
            if (afterSeekRecievedFrames == 0)
                Graphics.Blit(videoPlayer.targetTexture, currentTexture);  
            videoPlayer.targetTexture = switchBuffer ? previousTexture : currentTexture;
            switchBuffer = !switchBuffer;
            if (!seeking && afterSeekRecievedFrames > 1) {
                if (shouldBePaused)
                    videoPlayer.Pause();
                else
                    videoPlayer.Play();
            }
            if (!seeking)
                afterSeekRecievedFrames++;
        }

        

        /// <summary>
        /// A queued forced seek is replayed immediately, with lastSeek reset to bypass the
        /// throttle. Otherwise playback resumes, and frameReady reapplies any pause later.
        /// </summary>
        private void VideoPlayer_seekCompleted(VideoPlayer source) {
            seeking = false;
            log.Info("Seek finished");
            if (forceSeekFrame >= 0) {
                lastSeek = DateTime.MinValue;
                Seek(forceSeekFrame);
                forceSeekFrame = -1;
            } else {
                videoPlayer.Play();
            }
        }

        private void VideoPlayer_errorReceived(VideoPlayer source, string message)
        {
            log.Error("VideoPlayer error: " + message);
        }
    }
}
