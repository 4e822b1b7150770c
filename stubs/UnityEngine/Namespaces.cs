// Stand-in for the smaller Unity engine namespaces that the project imports: Rendering, SceneManagement, Analytics
// (custom events kept for the host to read), Profiling, Assertions, Scripting, Serialization and CrashReportHandler.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume = 4, CustomProvided = 8 }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum IndexFormat { UInt16, UInt32 }

    // Third-order spherical harmonics for RGB: 3 x 9 coefficients.
    public struct SphericalHarmonicsL2
    {
        float[] coefficients;

        float[] Coefficients => coefficients ??= new float[27];

        public float this[int rgb, int coefficient]
        {
            get => Coefficients[rgb * 9 + coefficient];
            set => Coefficients[rgb * 9 + coefficient] = value;
        }

        public void Clear() => coefficients = new float[27];

        public void AddAmbientLight(Color color)
        {
            this[0, 0] += color.r * 2.0f * Mathf.Sqrt(Mathf.PI);
            this[1, 0] += color.g * 2.0f * Mathf.Sqrt(Mathf.PI);
            this[2, 0] += color.b * 2.0f * Mathf.Sqrt(Mathf.PI);
        }

        public static SphericalHarmonicsL2 operator *(SphericalHarmonicsL2 sh, float f)
        {
            var r = new SphericalHarmonicsL2();
            for (int i = 0; i < 27; i++) r.Coefficients[i] = sh.Coefficients[i] * f;
            return r;
        }

        public static SphericalHarmonicsL2 operator +(SphericalHarmonicsL2 a, SphericalHarmonicsL2 b)
        {
            var r = new SphericalHarmonicsL2();
            for (int i = 0; i < 27; i++) r.Coefficients[i] = a.Coefficients[i] + b.Coefficients[i];
            return r;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        /// <summary>
        /// The name, load state and build index are fixed values in this stub, whereas Unity
        /// reports those of the actual scene.
        /// </summary>
        public string name => "Main";
        public bool isLoaded => true;
        public int buildIndex => 0;
        public GameObject[] GetRootGameObjects() => System.Linq.Enumerable.ToArray(GameObject.Roots);
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => default;
        /// <summary>
        /// Loading and unloading by name return a new AsyncOperation here and change no scenes,
        /// unlike Unity, which loads or unloads the named scene.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) => new AsyncOperation();
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => new AsyncOperation();
        public static AsyncOperation UnloadSceneAsync(string sceneName) => new AsyncOperation();
        /// <summary>
        /// LoadScene has an empty body in this stub, while Unity replaces the open scenes with the
        /// named scene or adds it to them.
        /// </summary>
        public static void LoadScene(string sceneName) { }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    // Unity Analytics: the custom events are kept, in order, for the host to read.
    public static class Analytics
    {
        static readonly List<(string name, IDictionary<string, object> data)> sent = new List<(string, IDictionary<string, object>)>();

        public static IReadOnlyList<(string name, IDictionary<string, object> data)> SentEvents => sent;
        public static bool enabled { get; set; } = true;

        public static AnalyticsResult CustomEvent(string customEventName) => CustomEvent(customEventName, new Dictionary<string, object>());

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (!enabled) return AnalyticsResult.AnalyticsDisabled;
            lock (sent) sent.Add((customEventName, eventData));
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult SetUserId(string userId) => AnalyticsResult.Ok;
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
        public static long GetTotalReservedMemoryLong() => Environment.WorkingSet;
        /// <summary>
        /// Sampling does nothing here, unlike Unity, which records named samples for its Profiler.
        /// </summary>
        public static void BeginSample(string name) { }
        public static void EndSample() { }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage ?? message) { }
    }

    public static class Assert
    {
        static void Fail(string message, string userMessage)
        {
            Debug.LogError("Assertion failed: " + (userMessage ?? message));
        }

        public static void IsTrue(bool condition) { if (!condition) Fail("Value was False", null); }
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) { if (condition) Fail("Value was True", null); }
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        public static void IsNull(object value) { if (value != null) Fail("Value was not Null", null); }
        public static void IsNull(object value, string message) { if (value != null) Fail("Value was not Null", message); }
        public static void IsNotNull(object value) { if (value == null) Fail("Value was Null", null); }
        public static void IsNotNull(object value, string message) { if (value == null) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual) { if (!Equals(expected, actual)) Fail($"Values are not equal: {expected} != {actual}", null); }
        public static void AreEqual<T>(T expected, T actual, string message) { if (!Equals(expected, actual)) Fail($"Values are not equal: {expected} != {actual}", message); }
        public static void AreNotEqual<T>(T expected, T actual) { if (Equals(expected, actual)) Fail($"Values are equal: {expected}", null); }
    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute
    {
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        /// <summary>
        /// The old name is discarded in this stub, unlike Unity, which exposes it through an
        /// oldName property.
        /// </summary>
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace UnityEngine.CrashReportHandler
{
    public static class CrashReportHandler
    {
        static readonly Dictionary<string, string> metadata = new Dictionary<string, string>();
        public static bool enableCaptureExceptions { get; set; } = true;
        public static void SetUserMetadata(string key, string value) { lock (metadata) metadata[key] = value; }
        public static string GetUserMetadata(string key) { lock (metadata) return metadata.TryGetValue(key, out var v) ? v : null; }
    }
}

namespace UnityEngine.Networking
{
    public static class UnityWebRequest
    {
        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "");
        public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s ?? "");
    }
}

namespace UnityEngine.Bindings
{
    // The engine's binding attributes: nothing of it is called, the namespace is imported.
    internal static class BindingsNamespace
    {
    }
}
