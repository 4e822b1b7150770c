// Stand-in for the UI types that real Unity keeps in namespace UnityEngine (UIModule, TextRenderingModule):
// Canvas, CanvasGroup, CanvasRenderer, RectTransformUtility, RectOffset, TextGenerator and the text enums.
// A root screen-space canvas lays itself out as Unity does: its RectTransform is Screen.width x Screen.height
// divided by scaleFactor, centred on the screen and scaled by scaleFactor, so that world coordinates under it
// are screen pixels. That is done before the first frame it sees (Start), each frame, when scaleFactor is set,
// and on Canvas.ForceUpdateCanvases(); a change of size sends OnRectTransformDimensionsChange to the components
// of each RectTransform whose size changed. Nothing is drawn. Canvas derives from MonoBehaviour (Behaviour in
// Unity) so that the frame loop runs it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [Flags]
    public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public sealed class Canvas : MonoBehaviour
    {
        static readonly List<Canvas> all = new List<Canvas>();
        RenderMode renderModeField;
        float scaleFactorField = 1f;
        Vector2 appliedSize = new Vector2(-1f, -1f);

        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases willRenderCanvases;

        public RenderMode renderMode { get => renderModeField; set { renderModeField = value; if (started) UpdateRootRect(); } }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public bool pixelPerfect { get; set; }
        public bool overrideSorting { get; set; }
        public bool overridePixelPerfect { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int targetDisplay { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public float normalizedSortingGridSize { get; set; } = 0.1f;
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        public int renderOrder => all.IndexOf(rootCanvas);
        public int cachedSortingLayerValue => sortingLayerID;
        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);

        // A nested canvas takes the scale of its root, as in Unity.
        public float scaleFactor
        {
            get => isRootCanvas ? scaleFactorField : rootCanvas.scaleFactor;
            set
            {
                value = Mathf.Max(value, 0.0001f);
                if (scaleFactorField == value) return;
                scaleFactorField = value;
                if (isRootCanvas) UpdateRootRect();
            }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled) root = c;
                }
                return root;
            }
        }

        public bool isRootCanvas => rootCanvas == this;

        public static void ForceUpdateCanvases()
        {
            foreach (var c in all.ToList())
                if (c != null && c.isActiveAndEnabled && c.isRootCanvas) c.UpdateRootRect();
            willRenderCanvases?.Invoke();
        }

        /// <summary>
        /// Each call builds a new Material from the UI/Default shader, whereas Unity hands back one
        /// shared built-in material every time.
        /// </summary>
        public static Material GetDefaultCanvasMaterial() => new Material(Shader.Find("UI/Default"));
        public static Material GetETC1SupportedCanvasMaterial() => GetDefaultCanvasMaterial();

        void OnEnable()
        {
            if (!all.Contains(this)) all.Add(this);
        }

        void OnDisable() => all.Remove(this);

        void Start() => UpdateRootRect();
        void Update() => UpdateRootRect();
        void LateUpdate() => UpdateRootRect();

        // Drives the RectTransform of a root screen-space canvas from the screen and the scale factor.
        internal void UpdateRootRect()
        {
            if (!isActiveAndEnabled || renderModeField == RenderMode.WorldSpace || !isRootCanvas || !(transform is RectTransform rt)) return;
            float s = scaleFactorField;
            var size = new Vector2(Screen.width / s, Screen.height / s);
            var before = appliedSize == size ? null : RectSizes(rt);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            rt.localScale = new Vector3(s, s, s);
            rt.localRotation = Quaternion.identity;
            var z = renderModeField == RenderMode.ScreenSpaceCamera ? rt.localPosition.z : 0f;
            rt.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, z);
            if (before == null) return;
            appliedSize = size;
            foreach (var pair in before)
                if (pair.Key != null && pair.Key.rect.size != pair.Value && pair.Key.gameObject.activeInHierarchy)
                    foreach (var mb in pair.Key.GetComponents<MonoBehaviour>().Where(m => m.isActiveAndEnabled))
                        mb.CallMessage("OnRectTransformDimensionsChange");
        }

        static Dictionary<RectTransform, Vector2> RectSizes(RectTransform root)
        {
            var sizes = new Dictionary<RectTransform, Vector2>();
            foreach (var go in root.gameObject.SelfAndDescendants())
                if (go.transform is RectTransform r) sizes[r] = r.rect.size;
            return sizes;
        }
    }

    // Holds the colour and alpha that a Graphic would be drawn with (Selectable transitions and fades write here).
    public sealed class CanvasRenderer : Component
    {
        Color color = Color.white;

        public bool cull { get; set; }
        public bool cullTransparentMesh { get; set; }
        public bool hasPopInstruction { get; set; }
        public int absoluteDepth { get; internal set; } = -1;
        public int materialCount { get; set; }
        public int relativeDepth => absoluteDepth;
        /// <summary>
        /// Fixed at false in this stub, while Unity reports whether the renderer has moved since it
        /// was last drawn.
        /// </summary>
        public bool hasMoved => false;

        public void SetColor(Color c) => color = c;
        public Color GetColor() => color;
        public void SetAlpha(float alpha) => color.a = alpha;
        public float GetAlpha() => color.a;
        public float GetInheritedAlpha()
        {
            float a = color.a;
            foreach (var g in GetComponentsInParent<CanvasGroup>(true))
            {
                a *= g.enabled ? g.alpha : 1f;
                if (g.enabled && g.ignoreParentGroups) break;
            }
            return a;
        }
        /// <summary>
        /// SetMaterial, SetTexture and Clear do nothing here; in Unity the first two store the
        /// material and texture on the renderer and Clear removes its cached vertices.
        /// </summary>
        public void SetMaterial(Material material, int index) { }
        public void SetTexture(Texture texture) { }
        public void Clear() { }
    }

    [DisallowMultipleComponent]
    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        float alphaField = 1f;

        public float alpha { get => alphaField; set => alphaField = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;
    }

    [Serializable]
    public class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;

        public Rect Add(Rect rect) => new Rect(rect.x - left, rect.y - bottom, rect.width + horizontal, rect.height + vertical);
        public Rect Remove(Rect rect) => new Rect(rect.x + left, rect.y + bottom, rect.width - horizontal, rect.height - vertical);
        public override string ToString() => $"RectOffset (l:{left} r:{right} t:{top} b:{bottom})";
    }

    // Screen points and rectangles. Under a screen-space canvas (overlay, or camera, which is laid out the same way
    // here) world coordinates are screen pixels and the camera is not needed; under a world-space canvas the point
    // is cast from the camera onto the rectangle's plane.
    public static class RectTransformUtility
    {
        static bool IsScreenSpace(Transform t, Camera cam)
        {
            var canvases = t.GetComponentsInParent<Canvas>(true);
            if (canvases.Length == 0) return cam == null;
            return canvases[canvases.Length - 1].renderMode != RenderMode.WorldSpace || cam == null;
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            if (rect == null) return false;
            if (IsScreenSpace(rect, cam))
            {
                var local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
                worldPoint = rect.TransformPoint(new Vector3(local.x, local.y, 0f));
                return true;
            }
            var ray = cam.ScreenPointToRay(screenPoint);
            Vector3 normal = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(ray.direction, normal);
            if (Mathf.Abs(denom) < 1e-6f) return false;
            float dist = Vector3.Dot(rect.position - ray.origin, normal) / denom;
            if (dist < 0f) return false;
            worldPoint = ray.GetPoint(dist);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local)) return false;
            var r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);

        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos) => cam != null ? cam.ScreenPointToRay(screenPos) : new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);

        /// <summary>
        /// Both return their input unchanged, whereas Unity rounds the point or rectangle to whole
        /// screen pixels when the canvas is pixel perfect.
        /// </summary>
        public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas) => point;
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) => rectTransform.rect;

        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var corners = new Vector3[4];
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            bool any = false;
            foreach (var rt in child.GetComponentsInChildren<RectTransform>())
            {
                rt.GetWorldCorners(corners);
                foreach (var c in corners)
                {
                    var p = root.InverseTransformPoint(c);
                    min = Vector3.Min(min, p);
                    max = Vector3.Max(max, p);
                    any = true;
                }
            }
            if (!any) return new Bounds(Vector3.zero, Vector3.zero);
            var b = new Bounds(min, Vector3.zero);
            b.Encapsulate(max);
            return b;
        }

        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);

        public static void FlipLayoutOnAxis(RectTransform rect, int axis, bool keepPositioning, bool recursive)
        {
            if (rect == null) return;
            if (recursive)
                foreach (Transform child in rect)
                    if (child is RectTransform c) FlipLayoutOnAxis(c, axis, false, true);
            Vector2 pivot = rect.pivot, min = rect.anchorMin, max = rect.anchorMax, pos = rect.anchoredPosition;
            pivot[axis] = 1f - pivot[axis];
            rect.pivot = pivot;
            if (keepPositioning) return;
            pos[axis] = -pos[axis];
            rect.anchoredPosition = pos;
            float t = min[axis];
            min[axis] = 1f - max[axis];
            max[axis] = 1f - t;
            rect.anchorMin = min;
            rect.anchorMax = max;
        }

        public static void FlipLayoutAxes(RectTransform rect, bool keepPositioning, bool recursive)
        {
            if (rect == null) return;
            if (recursive)
                foreach (Transform child in rect)
                    if (child is RectTransform c) FlipLayoutAxes(c, false, true);
            static Vector2 Swap(Vector2 v) => new Vector2(v.y, v.x);
            rect.pivot = Swap(rect.pivot);
            rect.sizeDelta = Swap(rect.sizeDelta);
            if (keepPositioning) return;
            rect.anchoredPosition = Swap(rect.anchoredPosition);
            rect.anchorMin = Swap(rect.anchorMin);
            rect.anchorMax = Swap(rect.anchorMax);
        }
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public bool alignByGeometry;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public bool updateBounds;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
        public bool generateOutOfBounds;
    }

    public struct UILineInfo
    {
        public int startCharIdx;
        public int height;
        public float topY;
        public float leading;
    }

    // Text measurement without a font rasteriser: a glyph is 0.55 em wide (0.6 in bold), a line is 1.15 em high
    // times the line spacing, and wrapping breaks between words when the settings wrap within a width.
    public sealed class TextGenerator
    {
        static readonly Regex Tags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>", RegexOptions.Compiled);
        readonly List<UILineInfo> lineList = new List<UILineInfo>();

        public TextGenerator() { }
        /// <summary>
        /// The capacity is ignored here; Unity uses it to preallocate the generator's vertex
        /// buffers.
        /// </summary>
        public TextGenerator(int initialCapacity) { }

        public int lineCount => lineList.Count;
        public IList<UILineInfo> lines => lineList;
        public void GetLines(List<UILineInfo> result) { result.Clear(); result.AddRange(lineList); }
        public int characterCount { get; private set; }
        public int characterCountVisible => characterCount;
        public int fontSizeUsedForBestFit { get; private set; }
        public Rect rectExtents { get; private set; }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            var laid = Layout(str, settings, false);
            return laid.Count == 0 ? 0f : laid.Max(l => Width(l, settings)) * Scale(settings);
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            var laid = Layout(str, settings, settings.horizontalOverflow == HorizontalWrapMode.Wrap);
            return laid.Count * LineHeight(settings) * Scale(settings);
        }

        public bool Populate(string str, TextGenerationSettings settings)
        {
            var laid = Layout(str, settings, settings.horizontalOverflow == HorizontalWrapMode.Wrap);
            lineList.Clear();
            int start = 0;
            float lh = LineHeight(settings) * Scale(settings);
            for (int i = 0; i < laid.Count; i++)
            {
                lineList.Add(new UILineInfo { startCharIdx = start, height = Mathf.RoundToInt(lh), topY = -i * lh });
                start += laid[i].Length;
            }
            characterCount = (str ?? "").Length;
            // This is always the requested size, and Layout never shrinks text for
            // resizeTextForBestFit, whereas Unity reports the size that best fit chose.
            fontSizeUsedForBestFit = settings.fontSize;
            float w = laid.Count == 0 ? 0f : laid.Max(l => Width(l, settings)) * Scale(settings);
            rectExtents = new Rect(0f, -laid.Count * lh, w, laid.Count * lh);
            return true;
        }

        /// <summary>
        /// The context object is ignored and nothing is logged, while Unity logs generation
        /// problems against that object.
        /// </summary>
        public bool PopulateWithErrors(string str, TextGenerationSettings settings, GameObject context) => Populate(str, settings);
        public void Invalidate() => lineList.Clear();

        static float Scale(TextGenerationSettings s) => s.scaleFactor > 0f ? s.scaleFactor : 1f;
        static int Size(TextGenerationSettings s) => s.fontSize > 0 ? s.fontSize : (s.font != null ? s.font.fontSize : 14);
        static float CharWidth(TextGenerationSettings s) => Size(s) * (s.fontStyle == FontStyle.Bold || s.fontStyle == FontStyle.BoldAndItalic ? 0.6f : 0.55f);
        static float LineHeight(TextGenerationSettings s) => Size(s) * 1.15f * (s.lineSpacing > 0f ? s.lineSpacing : 1f);
        static float Width(string line, TextGenerationSettings s) => line.TrimEnd(' ').Length * CharWidth(s);

        static List<string> Layout(string str, TextGenerationSettings s, bool wrap)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(str)) return result;
            if (s.richText) str = Tags.Replace(str, "");
            float maxWidth = s.generationExtents.x / Scale(s);
            bool wraps = wrap && maxWidth > 0f && maxWidth < float.MaxValue / 2f;
            foreach (var para in str.Replace("\r\n", "\n").Split('\n'))
            {
                if (!wraps)
                {
                    result.Add(para);
                    continue;
                }
                var line = new StringBuilder();
                foreach (var word in Regex.Split(para, "(?<= )"))
                {
                    if (line.Length > 0 && Width(line + word, s) > maxWidth)
                    {
                        result.Add(line.ToString());
                        line.Clear();
                    }
                    string w = word;
                    while (line.Length == 0 && w.Length > 1 && Width(w, s) > maxWidth)
                    {
                        int fit = Math.Max(1, (int)(maxWidth / CharWidth(s)));
                        result.Add(w.Substring(0, Math.Min(fit, w.Length)));
                        w = w.Substring(Math.Min(fit, w.Length));
                    }
                    line.Append(w);
                }
                result.Add(line.ToString());
            }
            return result;
        }
    }
}

namespace UnityEngine.UI.Extensions
{
    // The project imports this namespace (Unity UI Extensions) without using a type from it.
    public static class NamespaceMarker
    {
    }
}
