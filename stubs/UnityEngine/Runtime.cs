// Stand-in for the Unity player's runtime services: Application (a macOS player, data folders under the working
// directory), Time (advanced by the frame loop), Debug (to standard error and Application.logMessageReceived),
// Screen, Input (fed by the host), SystemInfo, QualitySettings, Cursor and the enums they use.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        tvOS = 31
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum SystemLanguage
    {
        Czech = 7,
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Spanish = 34,
        Unknown = 42
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Application
    {
        static readonly List<string> openedUrls = new List<string>();

        /// <summary>
        /// The platform is fixed here as a macOS player, whatever the host runs on; Unity reports
        /// the platform the player was actually built for.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.OSXPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => false;
        public static string version { get; set; } = "3.0.0";
        public static string unityVersion => "2020.3.0f1";
        public static string companyName => "Sydenor";
        public static string productName => "Sydenor";
        public static string identifier => "com.sydenor.app";
        // As on a macOS player: <data root>/<company>/<product>.
        public static string persistentDataPath => EnsureDir(Path.Combine(HostDataRoot, companyName, productName));
        public static string dataPath => Path.Combine(HostDataRoot, "Data");
        public static string streamingAssetsPath => Path.Combine(HostDataRoot, "StreamingAssets");
        public static string temporaryCachePath => EnsureDir(Path.Combine(HostDataRoot, "cache"));

        // The folder under which the player keeps its data (the working directory unless the host names another).
        public static string HostDataRoot { get; set; } = Environment.CurrentDirectory;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        /// <summary>
        /// Focus is always reported as held here.
        /// </summary>
        public static bool isFocused => true;

        // The URLs that the app asked the system to open, for the host to show.
        public static IReadOnlyList<string> OpenedUrls => openedUrls;

        public static event Action quitting;
        public static event Action lowMemory;
        public static event Action<bool> focusChanged;
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string EnsureDir(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// The URL is only recorded and printed to standard error here; Unity hands it to the
        /// operating system, which opens it, usually in a browser.
        /// </summary>
        public static void OpenURL(string url)
        {
            lock (openedUrls) openedUrls.Add(url);
            Console.Error.WriteLine("[OpenURL] " + url);
        }

        public static void Quit() => Quit(0);

        public static void Quit(int exitCode)
        {
            PlayerLoop.ExitCode = exitCode;
            PlayerLoop.Quit();
        }

        internal static void RaiseQuitting() => quitting?.Invoke();
        public static void RaiseLowMemory() => lowMemory?.Invoke();

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            if (PlayerLoop.IsMainThread) logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// This is the sum of the frame times passed to Advance, so it stops while no frames run.
        /// In Unity, it is wall-clock time since the player started.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeSinceLevelLoad => time;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild => false;

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception, exception?.StackTrace);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        /// <summary>
        /// Break, DrawLine and DrawRay do nothing here. In the Unity editor, Break pauses play mode
        /// and the two draw calls show lines in the Scene view.
        /// </summary>
        public static void Break() { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }

        static void Write(LogType type, object message, string stackTrace = "")
        {
            string text = message?.ToString() ?? "Null";
            Console.Error.WriteLine($"[{type}] {text}");
            Application.RaiseLog(text, stackTrace ?? "", type);
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi => 96f;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Landscape;
        public static Rect safeArea => new Rect(0f, 0f, width, height);
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions => new[] { currentResolution };

        /// <summary>
        /// The new size applies at once here. In Unity, a resolution change takes effect only when
        /// the current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
            fullScreen = fullscreen;
        }

        /// <summary>
        /// Only the fullScreen flag follows the mode here, and fullScreenMode keeps its old value;
        /// Unity also sets fullScreenMode to the mode passed.
        /// </summary>
        public static void SetResolution(int w, int h, FullScreenMode mode) => SetResolution(w, h, mode != FullScreenMode.Windowed);
    }

    // Keyboard and mouse, as the host feeds them: a key pressed by the host is down for one frame.
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly HashSet<string> buttonsDown = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static bool mousePresent => true;
        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => down.Count > 0;
        /// <summary>
        /// Nothing in this stub ever fills inputString, so it stays empty. Unity fills it with the
        /// characters typed during the frame.
        /// </summary>
        public static string inputString { get; private set; } = "";
        public static int touchCount => 0;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
        public static bool GetButtonDown(string name) => buttonsDown.Contains(name);
        public static float GetAxis(string name) => axes.TryGetValue(name, out var v) ? v : 0f;
        /// <summary>
        /// The raw value is the same as GetAxis here. In Unity, GetAxis is smoothed over several
        /// frames, while GetAxisRaw gives the unsmoothed value.
        /// </summary>
        public static float GetAxisRaw(string name) => GetAxis(name);

        // The host presses a key for the next frame (with the virtual buttons and axes it maps to).
        public static void PressKey(KeyCode key)
        {
            down.Add(key);
            held.Add(key);
            if (key == KeyCode.Return || key == KeyCode.KeypadEnter || key == KeyCode.Space) buttonsDown.Add("Submit");
            if (key == KeyCode.Escape) buttonsDown.Add("Cancel");
            if (key == KeyCode.LeftArrow) axes["Horizontal"] = -1f;
            if (key == KeyCode.RightArrow) axes["Horizontal"] = 1f;
            if (key == KeyCode.DownArrow) axes["Vertical"] = -1f;
            if (key == KeyCode.UpArrow) axes["Vertical"] = 1f;
        }

        // Called by the host after a frame: pressed keys are released.
        public static void EndFrame()
        {
            up.Clear();
            up.UnionWith(down);
            held.ExceptWith(down);
            down.Clear();
            buttonsDown.Clear();
            axes.Clear();
            mouseScrollDelta = Vector2.zero;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2,
        JoystickButton0 = 330,
        JoystickButton14 = 344
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => "headless-" + Environment.MachineName;
        public static string deviceModel => "MacBookPro";
        public static string deviceName => Environment.MachineName;
        public static string operatingSystem => "Mac OS X 10.15.7";
        public static int processorCount => Environment.ProcessorCount;
        public static int systemMemorySize => 16384;
        public static int graphicsMemorySize => 2048;
        public static int graphicsShaderLevel => 50;
        public static string graphicsDeviceName => "Headless";
        public static bool supportsGyroscope => false;
    }

    public enum ShadowQuality
    {
        Disable,
        HardOnly,
        All
    }

    public enum ShadowResolution
    {
        Low,
        Medium,
        High,
        VeryHigh
    }

    public static class QualitySettings
    {
        public static int qualityLevel { get; private set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static float shadowDistance { get; set; } = 150f;
        public static int shadowCascades { get; set; } = 2;
        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; } = 1;

        public static void SetQualityLevel(int index) => qualityLevel = index;
        /// <summary>
        /// Only the index is stored here, and applyExpensiveChanges is ignored. In Unity, changing
        /// the level also applies that level's preset to settings such as shadows and
        /// anti-aliasing.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => qualityLevel = index;
    }

    public enum CursorMode
    {
        Auto,
        ForceSoftware
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        /// <summary>
        /// The call does nothing here; in Unity it replaces the cursor image with the given
        /// texture.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
