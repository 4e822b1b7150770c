// Stand-in for the Unity engine's assets (textures, sprites, fonts, materials, shaders, meshes, audio clips, text assets)
// and Resources.Load: text assets come from the Resources/ folder at the working directory's root (or the nearest
// parent that has one); art is a blank placeholder, since nothing is rendered. Texture2D keeps its pixels for real.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's asset types with no rendering. Texture2D and Material keep what is written
    /// to them. Resources.Load looks for a text file under Root by trying a fixed list of
    /// extensions. When none is found, it builds a blank asset of the asked type through
    /// Placeholder. GameObject prefabs are cached by path, so repeated loads of one path share one
    /// object.
    /// </summary>
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            pixels = new Color[Math.Max(0, width * height)];
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

        public TextureFormat format { get; }
        public static Texture2D whiteTexture => Filled(Color.white);
        public static Texture2D blackTexture => Filled(Color.black);

        static Texture2D Filled(Color c)
        {
            var t = new Texture2D(4, 4);
            t.SetPixels(Enumerable.Repeat(c, 16).ToArray());
            return t;
        }

        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge here, whatever wrapMode says;
        /// Unity repeats them when the wrap mode is Repeat.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float tx = x - x0, ty = y - y0;
            return Color.Lerp(Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx), Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx), ty);
        }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public Color32[] GetPixels32() => pixels.Select(c => (Color32)c).ToArray();
        public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
        public void SetPixels32(Color32[] colors) => SetPixels(colors.Select(c => (Color)c).ToArray());
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors) => SetPixels(x, y, blockWidth, blockHeight, colors.Select(c => (Color)c).ToArray());

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public bool Reinitialize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[w * h];
            return true;
        }

        public bool Resize(int w, int h) => Reinitialize(w, h);

        // Images are not decoded: the texture keeps the bytes' size as a 1x1 blank and accepts any data.
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable) { EncodedData = data; return data != null && data.Length > 0; }
        public void LoadRawTextureData(byte[] data) { EncodedData = data; }
        /// <summary>
        /// Returns the bytes last passed to LoadImage or LoadRawTextureData unchanged, or an empty
        /// array; Unity encodes the texture's current pixels, so SetPixels changes the result there
        /// but not here.
        /// </summary>
        public byte[] EncodeToPNG() => EncodedData ?? new byte[0];
        public byte[] EncodeToJPG() => EncodedData ?? new byte[0];
        /// <summary>
        /// The quality argument is ignored.
        /// </summary>
        public byte[] EncodeToJPG(int quality) => EncodeToPNG();
        /// <summary>
        /// Does nothing, so the pixels stay as they were; Unity copies them from the active render
        /// target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        internal byte[] EncodedData;
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public static RenderTexture active { get; set; }

        public bool Create() => true;
        public void Release() { }
        public bool IsCreated() => true;
        /// <summary>
        /// Each call makes a new texture and ReleaseTemporary does nothing, whereas Unity pools
        /// temporary render textures.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);
        public static RenderTexture GetTemporary(int width, int height, int depth) => new RenderTexture(width, height, depth);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, border = border, name = texture?.name };
        }
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
        public int fontSize => 14;
        public bool dynamic => true;
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname);
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>
        /// Always returns a new shader with the given name; Unity returns null when no shader of
        /// that name exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        public static void EnableKeyword(string keyword) { }
        public static void DisableKeyword(string keyword) { }
        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalTexture(string name, Texture value) { }
    }

    // A material keeps the values that are set on it, so that what is read back is what was written.
    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            foreach (var kv in source.values) values[kv.Key] = kv.Value;
            keywords.UnionWith(source.keywords);
            name = source.name;
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public Vector2 mainTextureOffset { get; set; }
        public int renderQueue { get; set; } = 2000;
        public string[] shaderKeywords { get => keywords.ToArray(); set { keywords.Clear(); keywords.UnionWith(value); } }

        static string Key(int id) => "#" + id;

        public bool HasProperty(string name) => values.ContainsKey(name);
        public bool HasProperty(int id) => values.ContainsKey(Key(id));
        T Get<T>(string key, T def = default) => values.TryGetValue(key, out var v) && v is T t ? t : def;

        public void SetColor(string name, Color value) => values[name] = value;
        public void SetColor(int id, Color value) => values[Key(id)] = value;
        public Color GetColor(string name) => Get(name, Color.white);
        public Color GetColor(int id) => Get(Key(id), Color.white);
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetFloat(int id, float value) => values[Key(id)] = value;
        public float GetFloat(string name) => Get<float>(name);
        public float GetFloat(int id) => Get<float>(Key(id));
        public void SetInt(string name, int value) => values[name] = (float)value;
        public void SetInt(int id, int value) => values[Key(id)] = (float)value;
        public int GetInt(string name) => (int)Get<float>(name);
        public void SetVector(string name, Vector4 value) => values[name] = value;
        public void SetVector(int id, Vector4 value) => values[Key(id)] = value;
        public Vector4 GetVector(string name) => Get<Vector4>(name);
        public Vector4 GetVector(int id) => Get<Vector4>(Key(id));
        public void SetTexture(string name, Texture value) => values[name] = value;
        public void SetTexture(int id, Texture value) => values[Key(id)] = value;
        public Texture GetTexture(string name) => Get<Texture>(name);
        public Texture GetTexture(int id) => Get<Texture>(Key(id));
        public void SetMatrix(string name, Matrix4x4 value) => values[name] = value;
        public void SetMatrix(int id, Matrix4x4 value) => values[Key(id)] = value;
        public void SetTextureScale(string name, Vector2 value) => values[name + "_ST_scale"] = value;
        public void SetTextureOffset(string name, Vector2 value) => values[name + "_ST_offset"] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public void CopyPropertiesFromMaterial(Material m) { foreach (var kv in m.values) values[kv.Key] = kv.Value; }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void SetColor(int id, Color c) => values[id] = c;
        public void SetColor(string name, Color c) => SetColor(Shader.PropertyToID(name), c);
        public void SetFloat(int id, float f) => values[id] = f;
        public void SetFloat(string name, float f) => SetFloat(Shader.PropertyToID(name), f);
        public void SetTexture(int id, Texture t) => values[id] = t;
        public void SetTexture(string name, Texture t) => SetTexture(Shader.PropertyToID(name), t);
        public void SetVector(int id, Vector4 v) => values[id] = v;
        public void SetVector(string name, Vector4 v) => SetVector(Shader.PropertyToID(name), v);
        public Color GetColor(int id) => values.TryGetValue(id, out var v) && v is Color c ? c : Color.white;
        public float GetFloat(int id) => values.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public void Clear() => values.Clear();
        public bool isEmpty => values.Count == 0;
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds { get; set; }
        public int vertexCount => vertices.Length;
        public Rendering.IndexFormat indexFormat { get; set; }

        /// <summary>
        /// Colors and tangents are kept here; Unity's Clear drops all vertex data.
        /// </summary>
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; }
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
        public void SetTriangles(List<int> inTriangles, int submesh) => triangles = inTriangles.ToArray();
        public void SetTriangles(int[] inTriangles, int submesh) => triangles = inTriangles;
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => triangles = indices;
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh) => triangles = indices.ToArray();
        public void MarkDynamic() { }
        /// <summary>
        /// Every normal becomes up instead of being computed from the triangles as in Unity.
        /// </summary>
        public void RecalculateNormals() => normals = Enumerable.Repeat(Vector3.up, vertices.Length).ToArray();
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public void RecalculateTangents() => tangents = Enumerable.Repeat(new Vector4(1f, 0f, 0f, 1f), vertices.Length).ToArray();

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; set; }
        /// <summary>
        /// Fixed values: Unity reports the clip's real sample count, channel count and frequency.
        /// </summary>
        public int samples => 0;
        public int channels => 1;
        public int frequency => 44100;
    }

    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }

        public string text => Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
        public override string ToString() => text;
    }

    // An asset bundle of the stand-in is a zip archive: each image entry (.png, .jpg) is a texture named after the entry
    // (without its extension), holding the image's bytes. A file that is not such an archive does not load (null).
    public sealed class AssetBundle : Object
    {
        readonly List<Object> assets = new List<Object>();

        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? Load(File.ReadAllBytes(path), Path.GetFileName(path)) : null;
        public static AssetBundle LoadFromMemory(byte[] binary) => binary != null && binary.Length > 0 ? Load(binary, "memory") : null;

        static AssetBundle Load(byte[] bytes, string bundleName)
        {
            var bundle = new AssetBundle { name = bundleName };
            try
            {
                using var zip = new System.IO.Compression.ZipArchive(new MemoryStream(bytes), System.IO.Compression.ZipArchiveMode.Read);
                foreach (var entry in zip.Entries.Where(e => e.Name.EndsWith(".png", StringComparison.OrdinalIgnoreCase) || e.Name.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)))
                {
                    using var data = new MemoryStream();
                    using (var s = entry.Open()) s.CopyTo(data);
                    var texture = new Texture2D(4, 4) { name = Path.GetFileNameWithoutExtension(entry.Name) };
                    texture.LoadImage(data.ToArray());
                    bundle.assets.Add(texture);
                }
            }
            catch (InvalidDataException)
            {
                return null;
            }
            return bundle;
        }

        public Object[] LoadAllAssets() => assets.ToArray();
        /// <summary>
        /// Looks nothing up in the bundle: any name gives a fresh placeholder, where Unity returns
        /// null for an asset the bundle does not hold.
        /// </summary>
        public T LoadAsset<T>(string name) where T : Object => Resources.Placeholder(typeof(T), name) as T;
        public Object LoadAsset(string name, Type type) => Resources.Placeholder(type, name);
        public string[] GetAllAssetNames() => new string[0];
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly string[] textExtensions = { ".txt", ".xml", ".json", ".bytes", ".csv", ".html", ".htm", ".yaml", ".md" };
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        // The Resources/ folder: beside the working directory, or in the nearest parent that has one.
        public static string Root
        {
            get
            {
                for (var dir = new DirectoryInfo(Environment.CurrentDirectory); dir != null; dir = dir.Parent)
                {
                    var candidate = Path.Combine(dir.FullName, "Resources");
                    if (Directory.Exists(candidate)) return candidate;
                }
                return Path.Combine(Environment.CurrentDirectory, "Resources");
            }
        }

        static string FindText(string path)
        {
            string basePath = Path.Combine(Root, path);
            return textExtensions.Select(ext => basePath + ext).FirstOrDefault(File.Exists);
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path)
        {
            if (FindText(path) != null) return Load(path, typeof(TextAsset));
            bool prefab = path.StartsWith("Models/") || path.StartsWith("AnimatedObjects/") || path.StartsWith("Prefabs/") || path.EndsWith("Prefab");
            return Load(path, prefab ? typeof(GameObject) : typeof(Texture2D));
        }

        public static Object Load(string path, Type type)
        {
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                string file = FindText(path);
                if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                return null;
            }
            // Types other than text get a placeholder even when nothing exists at the path, where
            // Unity returns null.
            return Placeholder(type, Path.GetFileName(path), path);
        }

        /// <summary>
        /// Always empty; Unity returns every asset of the type found under the path.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object => new T[0];

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest { asset = Load<T>(path) };

        public static T GetBuiltinResource<T>(string path) where T : Object => Placeholder(typeof(T), path) as T;

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();

        public static void UnloadAsset(Object asset) { }

        // A blank asset of the asked type: art is not shipped with the headless player.
        internal static Object Placeholder(Type type, string name, string path = null)
        {
            if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(4, 4) { name = name }, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(4, 4) { name = name };
            if (type == typeof(Font)) return new Font(name);
            if (type == typeof(Material)) return new Material(Shader.Find(name)) { name = name };
            if (type == typeof(Shader)) return Shader.Find(name);
            if (type == typeof(AudioClip)) return new AudioClip { name = name };
            if (type == typeof(Mesh)) return new Mesh { name = name };
            if (type == typeof(GameObject)) return Prefab(path ?? name, (path ?? name).StartsWith("Models/") ? typeof(MeshRenderer) : null);
            if (typeof(Component).IsAssignableFrom(type)) return Prefab(path ?? name, type).GetComponent(type);
            return null;
        }

        // A prefab is an empty GameObject outside the scene (with the asked component; a model's has its MeshRenderer with a
        // material), which Instantiate copies into it.
        static GameObject Prefab(string path, Type component)
        {
            if (!prefabs.TryGetValue(path, out var go) || go == null)
            {
                go = new GameObject(Path.GetFileName(path));
                go.MakeAsset();
                prefabs[path] = go;
            }
            if (component != null && go.GetComponent(component) == null)
            {
                var added = go.AddComponent(component);
                if (added is Renderer renderer) renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = go.name };
            }
            return go;
        }
    }
}
