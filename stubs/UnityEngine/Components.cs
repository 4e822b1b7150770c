// Stand-in for the Unity engine's scene components that have no headless work to do (renderers, cameras, lights,
// colliders, animation, audio) and the static services behind them (Physics, Graphics, GL, RenderSettings):
// they hold what the project sets on them, since nothing is rendered, simulated or played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] materialsField = new Material[0];
        bool materialInstanced;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Only the enabled flag here, unlike Unity, where isVisible is true only while some camera
        /// renders the object.
        /// </summary>
        public bool isVisible => enabled;

        // As in Unity, the first use of material gives the renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!materialInstanced && materialsField.Length > 0 && materialsField[0] != null)
                {
                    materialsField = (Material[])materialsField.Clone();
                    materialsField[0] = new Material(materialsField[0]);
                    materialInstanced = true;
                }
                return materialsField.Length > 0 ? materialsField[0] : null;
            }
            set { materialsField = new[] { value }; materialInstanced = true; }
        }

        public Material sharedMaterial { get => materialsField.Length > 0 ? materialsField[0] : null; set { materialsField = new[] { value }; materialInstanced = false; } }
        /// <summary>
        /// Hands out the stored array itself, so element writes change the renderer; Unity returns
        /// a copy and also instances every material.
        /// </summary>
        public Material[] materials { get => materialsField; set => materialsField = value ?? new Material[0]; }
        public Material[] sharedMaterials { get => materials; set => materials = value; }
        /// <summary>
        /// A unit box at the object's position, unlike Unity's world bounds of the drawn geometry.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.one);
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public Rendering.LightProbeUsage lightProbeUsage { get; set; }
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; }

        readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        /// <summary>
        /// Both calls do nothing: no block is stored and GetPropertyBlock leaves its argument as
        /// passed, while Unity applies the block and copies it back.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties) { }
        public void GetPropertyBlock(MaterialPropertyBlock properties) { }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public float startWidth { get; set; }
        public float endWidth { get; set; }
        public bool useWorldSpace { get; set; } = true;
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        /// <summary>
        /// Replaces the points and so changes positionCount, unlike Unity, where the count stays as
        /// set.
        /// </summary>
        public void SetPositions(Vector3[] positions) => points = (Vector3[])positions.Clone();
    }

    public sealed class MeshFilter : Component
    {
        Mesh meshField;
        /// <summary>
        /// Gives the same mesh as sharedMesh, or a new empty one, unlike Unity, which gives the
        /// filter its own copy on first access.
        /// </summary>
        public Mesh mesh { get => meshField ??= new Mesh(); set => meshField = value; }
        public Mesh sharedMesh { get => meshField; set => meshField = value; }
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Any Camera that FindObjectOfType finds, without Unity's check for the MainCamera tag.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();
        /// <summary>
        /// Unity gives the camera rendering at that moment, and null otherwise.
        /// </summary>
        public static Camera current => main;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = Color.black;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        float? aspectField;
        public float aspect { get => aspectField ?? (pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight); set => aspectField = value; }
        /// <summary>
        /// Whole target or screen size; Unity scales it by rect.
        /// </summary>
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        /// <summary>
        /// Always perspective, even when orthographic is set, and assignments are ignored; in Unity
        /// an assigned matrix replaces the computed one.
        /// </summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                float f = 1f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
                var m = Matrix4x4.zero;
                m.m00 = f / aspect;
                m.m11 = f;
                m.m22 = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane);
                m.m23 = -2f * farClipPlane * nearClipPlane / (farClipPlane - nearClipPlane);
                m.m32 = -1f;
                return m;
            }
            set { }
        }
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix;

        public void Render() { }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector4 clip = projectionMatrix * (worldToCameraMatrix * new Vector4(position.x, position.y, position.z, 1f));
            float w = clip.w == 0f ? 1f : clip.w;
            return new Vector3((clip.x / w + 1f) / 2f, (clip.y / w + 1f) / 2f, -(worldToCameraMatrix * new Vector4(position.x, position.y, position.z, 1f)).z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float x = (pos.x / pixelWidth * 2f - 1f) * Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f) * aspect;
            float y = (pos.y / pixelHeight * 2f - 1f) * Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            return new Ray(transform.position, transform.TransformDirection(new Vector3(x, y, 1f)));
        }
    }

    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public int cullingMask { get; set; } = -1;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        /// <summary>
        /// A unit box at the object's position for every collider except MeshCollider, ignoring
        /// center, size and radius.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.one);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        // The world bounds of the mesh's bounds (placed, scaled and turned with the object).
        public override Bounds bounds
        {
            get
            {
                if (sharedMesh == null) return base.bounds;
                Bounds local = sharedMesh.bounds;
                var world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z)));
                return world;
            }
        }
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 origin { get; set; }
        /// <summary>
        /// Stored as given, while Unity's setter normalises it as the constructor does.
        /// </summary>
        public Vector3 direction { get; set; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider?.transform;
    }

    public struct LayerMask
    {
        static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Map" };
        public int value { get; set; }
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        public static int NameToLayer(string layerName) => layers.IndexOf(layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < layers.Count ? layers[layer] : "";
        public static int GetMask(params string[] names) { int m = 0; foreach (var n in names) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; } return m; }
    }

    // There is no physics scene: rays hit nothing.
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = default; return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = default; return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = default; return false; }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        public static void Blit(Texture source, Material mat) { }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void ClearWithSkybox(bool clearDepth, Camera camera) { }
    }

    public static class RenderSettings
    {
        public static float ambientIntensity { get; set; } = 1f;
        public static Rendering.SphericalHarmonicsL2 ambientProbe { get; set; }
        public static Material skybox { get; set; }
        public static Color ambientLight { get; set; } = Color.gray;
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static Rendering.AmbientMode ambientMode { get; set; }
    }

    public class LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers) { this.screenRelativeTransitionHeight = screenRelativeTransitionHeight; this.renderers = renderers; }
    }

    public class LODGroup : Component
    {
        LOD[] lods = new LOD[0];
        public bool enabled { get; set; } = true;
        public int lodCount => lods.Length;
        public LOD[] GetLODs() => lods;
        public void SetLODs(LOD[] value) => lods = value;
        public void RecalculateBounds() { }
        public void ForceLOD(int index) { }
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Takes any name, where Unity only sets parameters the controller defines; a trigger stays
        /// set until ResetTrigger.
        /// </summary>
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public void SetTrigger(string name) => parameters[name] = true;
        public void ResetTrigger(string name) => parameters.Remove(name);
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public void Play(string stateName) { }
        public void Play(string stateName, int layer, float normalizedTime) { }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimationClip : Object
    {
        readonly List<AnimationEvent> eventList = new List<AnimationEvent>();
        public float length { get; set; }
        public AnimationEvent[] events { get => eventList.ToArray(); set { eventList.Clear(); eventList.AddRange(value); } }
        public void AddEvent(AnimationEvent evt) => eventList.Add(evt);
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }
        public int intParameter { get; set; }
        public float floatParameter { get; set; }
        public string stringParameter { get; set; }
    }

    public sealed class AnimationState
    {
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float normalizedTime { get; set; }
    }

    public class Animation : Behaviour
    {
        string playing;
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        public AnimationClip clip { get; set; }
        public bool isPlaying => playing != null;
        /// <summary>
        /// Returns true even with no clip, where Unity returns false; playing stays set until Stop.
        /// </summary>
        public bool Play() { playing = clip?.name ?? ""; return true; }
        public bool Play(string animation) { playing = animation; return true; }
        public void Stop() => playing = null;
        public bool IsPlaying(string name) => playing == name;
        public AnimationState this[string name] => states.TryGetValue(name, out var s) ? s : states[name] = new AnimationState();
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }

        // The clips played, for the host to see; nothing is heard.
        public int PlayedCount { get; private set; }
        public AudioClip LastPlayed { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop or Pause, as no clip ends here.
        /// </summary>
        public void Play() { isPlaying = clip != null; if (clip != null) { PlayedCount++; LastPlayed = clip; } }
        public void PlayOneShot(AudioClip c) { PlayedCount++; LastPlayed = c; }
        public void PlayOneShot(AudioClip c, float volumeScale) => PlayOneShot(c);
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Built with Activator, so Awake and OnEnable, which Unity calls, never run.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Kept in memory only, and Save writes nothing, unlike Unity, which stores them on disk.
        /// </summary>
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteKey(string key) => values.Remove(key);
        public static void SetString(string key, string value) => values[key] = value;
        public static string GetString(string key, string def = "") => values.TryGetValue(key, out var v) ? (string)v : def;
        public static void SetInt(string key, int value) => values[key] = value;
        public static int GetInt(string key, int def = 0) => values.TryGetValue(key, out var v) ? (int)v : def;
        public static void Save() { }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Follows Newtonsoft.Json, which also writes properties and dictionaries that Unity's
        /// JsonUtility skips; a [Serializable] type is written by its fields here, private ones
        /// included.
        /// </summary>
        public static T FromJson<T>(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json, Settings);
        public static string ToJson(object obj) => Newtonsoft.Json.JsonConvert.SerializeObject(obj, Settings);

        static readonly Newtonsoft.Json.JsonSerializerSettings Settings = new Newtonsoft.Json.JsonSerializerSettings
        {
            ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver { IgnoreSerializableAttribute = false }
        };
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        public static Display[] displays => new[] { main };
        public int systemWidth => Screen.width;
        public int systemHeight => Screen.height;
        public int renderingWidth => Screen.width;
        public int renderingHeight => Screen.height;
    }

    public enum TouchScreenKeyboardType
    {
        Default,
        ASCIICapable,
        NumbersAndPunctuation,
        URL,
        NumberPad,
        PhonePad,
        NamePhonePad,
        EmailAddress,
        DecimalPad
    }

    public class TouchScreenKeyboard
    {
        public static bool isSupported => false;
        public static bool hideInput { get; set; }
    }

    public static class Handheld
    {
        public static void Vibrate() { }
    }

    // tvOS native crash reports: none on this player.
    public sealed class CrashReport
    {
        public static CrashReport lastReport => null;
        public static CrashReport[] reports => new CrashReport[0];
        public static void RemoveAll() { }
        public string text => "";
        public DateTime time => DateTime.MinValue;
        public void Remove() { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        /// <summary>
        /// Drops the text, which Unity keeps in a header field.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute() { }
        public SpaceAttribute(float height) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute() { }
        public TextAreaAttribute(int minLines, int maxLines) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
        public AddComponentMenu(string menuName, int order) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName) { }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
