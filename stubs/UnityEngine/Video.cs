// Stand-in for UnityEngine.Video's VideoPlayer: no decoder; it keeps the state the project sets
// (url, speed, frame, paused), reports itself prepared once a url is set, and advances its clock while playing.
namespace UnityEngine.Video
{
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
    public enum VideoSource { VideoClip, Url }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event FrameReadyEventHandler frameReady;
        public event EventHandler seekCompleted;
        public event ErrorEventHandler errorReceived;
        public event EventHandler prepareCompleted;

        public bool playOnAwake { get; set; } = true;
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public ushort controlledAudioTrackCount { get; set; }
        public bool sendFrameReadyEvents { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public VideoSource source { get; set; } = VideoSource.Url;
        public RenderTexture targetTexture { get; set; }
        public string url { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused => !isPlaying;
        public double clockTime { get; private set; }
        public double time { get => clockTime; set => clockTime = value; }
        /// <summary>
        /// The frame rate here is a fixed 30, and width and height below are a fixed 1920 by 1080,
        /// whatever the url, unlike Unity, which reports the loaded video's own values.
        /// </summary>
        public float frameRate => 30f;
        public long frame { get => (long)(clockTime * frameRate); set { clockTime = value / frameRate; seekCompleted?.Invoke(this); } }
        public uint width => 1920;
        public uint height => 1080;

        public void Prepare()
        {
            // Preparing finishes at once, and prepareCompleted fires inside this call, unlike
            // Unity, where Prepare is asynchronous and the event comes later.
            isPrepared = !string.IsNullOrEmpty(url);
            if (isPrepared) prepareCompleted?.Invoke(this);
            else errorReceived?.Invoke(this, "No url");
        }

        public void Play()
        {
            if (!isPrepared) Prepare();
            isPlaying = isPrepared;
        }

        public void Pause() => isPlaying = false;

        public void Stop()
        {
            isPlaying = false;
            clockTime = 0;
        }

        void Update()
        {
            if (!isPlaying) return;
            clockTime += Time.deltaTime * playbackSpeed;
            if (sendFrameReadyEvents) frameReady?.Invoke(this, frame);
        }
    }
}
