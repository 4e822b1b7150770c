// Stand-in for Unity's uGUI graphics: Graphic, MaskableGraphic, Text, Image, RawImage, Mask, RectMask2D, the mesh
// effects (Shadow, Outline), CanvasScaler and GraphicRaycaster. Graphics keep their state (text, font, colour,
// sprite, texture, raycastTarget...) without drawing; Text measures itself with TextGenerator's simple metrics.
// GraphicRaycaster finds, in drawing order, the raycast targets of its canvas whose rectangle contains the point,
// honouring CanvasGroup.blocksRaycasts, Mask and RectMask2D. CanvasScaler computes the scale factor as Unity does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }

    public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }
    public interface IMaskable { void RecalculateMasking(); }
    public interface IClippable { GameObject gameObject { get; } void RecalculateClipping(); RectTransform rectTransform { get; } void Cull(Rect clipRect, bool validRect); void SetClipRect(Rect value, bool validRect); }
    public interface IClipper { void PerformClipping(); }

    // Layout and graphic rebuilds happen at once here (nothing is drawn), so registering does nothing.
    public class CanvasUpdateRegistry
    {
        public static CanvasUpdateRegistry instance { get; } = new CanvasUpdateRegistry();
        public static void RegisterCanvasElementForLayoutRebuild(ICanvasElement element) { }
        public static bool TryRegisterCanvasElementForLayoutRebuild(ICanvasElement element) => true;
        public static void RegisterCanvasElementForGraphicRebuild(ICanvasElement element) { }
        public static bool TryRegisterCanvasElementForGraphicRebuild(ICanvasElement element) => true;
        public static void UnRegisterCanvasElementForRebuild(ICanvasElement element) { }
        public static bool IsRebuildingLayout() => false;
        public static bool IsRebuildingGraphics() => false;
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        static Material s_DefaultUI;
        protected static Material s_WhiteTexture;
        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public static Material defaultGraphicMaterial => s_DefaultUI ??= Canvas.GetDefaultCanvasMaterial();

        public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public Vector4 raycastPadding { get; set; }
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set { m_Material = value; SetMaterialDirty(); } }
        public virtual Material materialForRendering => material;
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;
        public bool useLegacyMeshGeneration { get; set; } = true;

        public Canvas canvas
        {
            get
            {
                foreach (var c in GetComponentsInParent<Canvas>(false))
                    if (c.isActiveAndEnabled) return c;
                return null;
            }
        }

        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();

        // The drawing order within the root canvas (-1 when the graphic is not drawn).
        public int depth
        {
            get
            {
                var c = canvas;
                if (c == null || !IsActive()) return -1;
                // Unity reads depth from CanvasRenderer.absoluteDepth. Here it is the graphic's
                // index among the active graphics under the root canvas, in hierarchy order.
                return Array.IndexOf(DrawOrder(c.rootCanvas), this);
            }
        }

        internal static Graphic[] DrawOrder(Canvas root) => root.GetComponentsInChildren<Graphic>().Where(g => g.IsActive()).ToArray();

        /// <summary>
        /// The dirty marks below queue nothing, and the callback registrations are dropped, so
        /// registered callbacks never run. In Unity, marking a graphic dirty queues it with
        /// CanvasUpdateRegistry and invokes the callbacks registered for that kind of change.
        /// </summary>
        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void Rebuild(CanvasUpdate update) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void SetNativeSize() { }
        public void RegisterDirtyLayoutCallback(UnityAction action) { }
        public void UnregisterDirtyLayoutCallback(UnityAction action) { }
        public void RegisterDirtyVerticesCallback(UnityAction action) { }
        public void UnregisterDirtyVerticesCallback(UnityAction action) { }
        public void RegisterDirtyMaterialCallback(UnityAction action) { }
        public void UnregisterDirtyMaterialCallback(UnityAction action) { }

        /// <summary>
        /// Both the rectangle and the point come back unchanged. Unity snaps them to whole pixels
        /// when the canvas is pixel perfect and not in world space.
        /// </summary>
        public Rect GetPixelAdjustedRect() => rectTransform != null ? rectTransform.rect : Rect.zero;
        public Vector2 PixelAdjustPoint(Vector2 point) => point;

        // Fades finish at once: the colour lands on the CanvasRenderer, as Unity's tween does in the end.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            var current = canvasRenderer.GetColor();
            var c = useRGB ? targetColor : new Color(current.r, current.g, current.b, targetColor.a);
            if (!useAlpha) c.a = current.a;
            canvasRenderer.SetColor(c);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);

        // Whether the point reaches this graphic: raycast filters (masks, CanvasGroups) up to an overriding canvas.
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            bool ignoreParentGroups = false;
            for (var t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var c in t.GetComponents<Component>())
                {
                    if (c is Canvas cv && cv.overrideSorting) stop = true;
                    if (!(c is ICanvasRaycastFilter filter)) continue;
                    if (c is Behaviour b && !b.isActiveAndEnabled) continue;
                    if (c is CanvasGroup group)
                    {
                        if (ignoreParentGroups) continue;
                        if (group.ignoreParentGroups) ignoreParentGroups = true;
                    }
                    if (!filter.IsRaycastLocationValid(sp, eventCamera)) return false;
                }
                if (stop) break;
            }
            return true;
        }

        protected override void OnRectTransformDimensionsChange() => SetLayoutDirty();
        protected override void OnTransformParentChanged() => SetAllDirty();
        protected override void OnCanvasHierarchyChanged() { }

        Transform ICanvasElement.transform => transform;
        bool ICanvasElement.IsDestroyed() => IsDestroyed();
    }

    public abstract class MaskableGraphic : Graphic, IClippable, IMaskable, IMaterialModifier
    {
        [Serializable] public class CullStateChangedEvent : UnityEvent<bool> { }

        public CullStateChangedEvent onCullStateChanged { get; set; } = new CullStateChangedEvent();
        public bool maskable { get; set; } = true;
        public bool isMaskingGraphic { get; set; }

        /// <summary>
        /// The material comes back unchanged. Cull neither sets CanvasRenderer.cull nor fires
        /// onCullStateChanged. In Unity, a masked graphic gets a stencil material here, and culling
        /// against the clip rectangle updates both.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
        public virtual void Cull(Rect clipRect, bool validRect) { }
        public virtual void SetClipRect(Rect clipRect, bool validRect) { }
        public virtual void SetClipSoftness(Vector2 clipSoftness) { }
        public virtual void RecalculateClipping() { }
        public virtual void RecalculateMasking() { }
    }

    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_Text = "";
        TextGenerator m_TextCache, m_TextCacheForLayout;

        public virtual string text
        {
            get => m_Text;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    if (string.IsNullOrEmpty(m_Text)) return;
                    m_Text = "";
                }
                else if (m_Text != value) m_Text = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public bool supportRichText { get; set; } = true;
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public bool alignByGeometry { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;
        public VerticalWrapMode verticalOverflow { get; set; } = VerticalWrapMode.Truncate;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;

        public TextGenerator cachedTextGenerator => m_TextCache ??= new TextGenerator();
        public TextGenerator cachedTextGeneratorForLayout => m_TextCacheForLayout ??= new TextGenerator();
        public override Texture mainTexture => font != null && font.material != null ? font.material.mainTexture : null;

        public float pixelsPerUnit
        {
            get
            {
                var c = canvas;
                if (c == null) return 1f;
                if (font == null || font.dynamic) return c.scaleFactor;
                return font.fontSize > 0 && fontSize > 0 ? (float)font.fontSize / fontSize : 1f;
            }
        }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            return new TextGenerationSettings
            {
                generationExtents = extents,
                font = font,
                fontSize = fontSize,
                fontStyle = fontStyle,
                lineSpacing = lineSpacing,
                richText = supportRichText,
                scaleFactor = pixelsPerUnit,
                textAnchor = alignment,
                alignByGeometry = alignByGeometry,
                resizeTextForBestFit = resizeTextForBestFit,
                resizeTextMinSize = resizeTextMinSize,
                resizeTextMaxSize = resizeTextMaxSize,
                horizontalOverflow = horizontalOverflow,
                verticalOverflow = verticalOverflow,
                color = color,
                pivot = rectTransform != null ? rectTransform.pivot : new Vector2(0.5f, 0.5f),
                generateOutOfBounds = true
            };
        }

        public static Vector2 GetTextAnchorPivot(TextAnchor anchor)
        {
            int i = (int)anchor;
            return new Vector2(i % 3 * 0.5f, 1f - i / 3 * 0.5f);
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        public virtual float preferredWidth => cachedTextGeneratorForLayout.GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero)) / pixelsPerUnit;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => cachedTextGeneratorForLayout.GetPreferredHeight(m_Text, GetGenerationSettings(new Vector2(GetPixelAdjustedRect().size.x, 0f))) / pixelsPerUnit;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;

        public void FontTextureChanged() { }

        public override string ToString() => $"{name} (Text: \"{m_Text}\")";
    }

    public class Image : MaskableGraphic, ILayoutElement, ICanvasRaycastFilter
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }
        public enum Origin90 { BottomLeft, TopLeft, TopRight, BottomRight }
        public enum Origin180 { Bottom, Left, Top, Right }
        public enum Origin360 { Bottom, Right, Top, Left }

        [SerializeField] Sprite m_Sprite;
        Sprite m_OverrideSprite;
        float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get => activeSprite; set { m_OverrideSprite = value; SetAllDirty(); } }
        Sprite activeSprite => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite;
        public Type type { get; set; } = Type.Simple;
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public float alphaHitTestMinimumThreshold { get; set; }
        public bool useSpriteMesh { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        public bool hasBorder => activeSprite != null && activeSprite.border != Vector4.zero;
        public override Texture mainTexture => activeSprite != null ? activeSprite.texture : null;

        public float pixelsPerUnit
        {
            get
            {
                float spritePixelsPerUnit = activeSprite != null ? activeSprite.pixelsPerUnit : 100f;
                var c = canvas;
                float reference = c != null ? c.referencePixelsPerUnit : 100f;
                return spritePixelsPerUnit / reference;
            }
        }

        public override void SetNativeSize()
        {
            var s = activeSprite;
            if (s == null) return;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(s.rect.width / pixelsPerUnit, s.rect.height / pixelsPerUnit);
            SetAllDirty();
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        public virtual float preferredWidth => activeSprite == null ? 0f : type == Type.Sliced || type == Type.Tiled ? (activeSprite.border.x + activeSprite.border.z) / pixelsPerUnit : activeSprite.rect.width / pixelsPerUnit;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => activeSprite == null ? 0f : type == Type.Sliced || type == Type.Tiled ? (activeSprite.border.y + activeSprite.border.w) / pixelsPerUnit : activeSprite.rect.height / pixelsPerUnit;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;

        // No texture is read back, so any threshold up to 1 lets the ray through.
        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) => alphaHitTestMinimumThreshold <= 1f;

        public void OnBeforeSerialize() { }
        public void OnAfterDeserialize() { }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;

        public Texture texture { get => m_Texture; set { if (m_Texture == value) return; m_Texture = value; SetMaterialDirty(); } }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public override Texture mainTexture => m_Texture;

        public override void SetNativeSize()
        {
            if (m_Texture == null) return;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(Mathf.RoundToInt(m_Texture.width * uvRect.width), Mathf.RoundToInt(m_Texture.height * uvRect.height));
        }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour, ICanvasRaycastFilter, IMaterialModifier
    {
        public RectTransform rectTransform => transform as RectTransform;
        public bool showMaskGraphic { get; set; } = true;
        public Graphic graphic => GetComponent<Graphic>();

        public virtual bool MaskEnabled() => IsActive() && graphic != null;
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        /// <summary>
        /// The material passes through unchanged, so nothing is masked when drawing. Unity returns
        /// a stencil-writing material here while the mask is enabled.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour, IClipper, ICanvasRaycastFilter
    {
        public RectTransform rectTransform => transform as RectTransform;
        public Vector4 padding { get; set; }
        public Vector2Int softness { get; set; }
        public Rect canvasRect => rectTransform.rect;

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        /// <summary>
        /// Nothing is clipped, and AddClippable keeps nothing. In Unity, PerformClipping computes
        /// the clip rectangle and passes it to every clippable that AddClippable collected.
        /// </summary>
        public virtual void PerformClipping() { }
        public void AddClippable(IClippable clippable) { }
        public void RemoveClippable(IClippable clippable) { }
    }

    [ExecuteInEditMode]
    public abstract class BaseMeshEffect : UIBehaviour
    {
        protected Graphic graphic => GetComponent<Graphic>();
    }

    /// <summary>
    /// This stub only keeps the settings and applies no mesh effect. Unity's Shadow adds a copy of
    /// the graphic's vertices, offset by effectDistance and tinted with effectColor; Outline does
    /// the same with four copies.
    /// </summary>
    public class Shadow : BaseMeshEffect
    {
        const float kMaxEffectDistance = 600f;
        Vector2 m_EffectDistance = new Vector2(1f, -1f);

        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public bool useGraphicAlpha { get; set; } = true;

        public Vector2 effectDistance
        {
            get => m_EffectDistance;
            set => m_EffectDistance = new Vector2(Mathf.Clamp(value.x, -kMaxEffectDistance, kMaxEffectDistance), Mathf.Clamp(value.y, -kMaxEffectDistance, kMaxEffectDistance));
        }
    }

    public class Outline : Shadow
    {
    }

    public class PositionAsUV1 : BaseMeshEffect
    {
    }

    [RequireComponent(typeof(Canvas))]
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }

        const float kLogBase = 2f;
        protected Canvas m_Canvas;
        float m_PrevScaleFactor = 1f;
        float m_PrevReferencePixelsPerUnit = 100f;

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; } = ScreenMatchMode.MatchWidthOrHeight;
        public float matchWidthOrHeight { get; set; }
        public Unit physicalUnit { get; set; } = Unit.Points;
        public float fallbackScreenDPI { get; set; } = 96f;
        public float defaultSpriteDPI { get; set; } = 96f;
        public float dynamicPixelsPerUnit { get; set; } = 1f;

        Canvas canvas => m_Canvas != null ? m_Canvas : m_Canvas = GetComponent<Canvas>();

        protected override void OnEnable()
        {
            base.OnEnable();
            m_Canvas = GetComponent<Canvas>();
            Handle();
        }

        protected override void OnDisable()
        {
            SetScaleFactor(1f);
            SetReferencePixelsPerUnit(100f);
            base.OnDisable();
        }

        protected virtual void Update() => Handle();

        protected virtual void Handle()
        {
            if (canvas == null || !canvas.isRootCanvas) return;
            if (canvas.renderMode == RenderMode.WorldSpace)
            {
                HandleWorldCanvas();
                return;
            }
            switch (uiScaleMode)
            {
                case ScaleMode.ConstantPixelSize: HandleConstantPixelSize(); break;
                case ScaleMode.ScaleWithScreenSize: HandleScaleWithScreenSize(); break;
                case ScaleMode.ConstantPhysicalSize: HandleConstantPhysicalSize(); break;
            }
        }

        protected virtual void HandleWorldCanvas()
        {
            SetScaleFactor(dynamicPixelsPerUnit);
            SetReferencePixelsPerUnit(referencePixelsPerUnit);
        }

        protected virtual void HandleConstantPixelSize()
        {
            SetScaleFactor(scaleFactor);
            SetReferencePixelsPerUnit(referencePixelsPerUnit);
        }

        protected virtual void HandleScaleWithScreenSize()
        {
            var screenSize = new Vector2(Screen.width, Screen.height);
            float scale = 0f;
            switch (screenMatchMode)
            {
                case ScreenMatchMode.MatchWidthOrHeight:
                    float logWidth = Mathf.Log(screenSize.x / referenceResolution.x, kLogBase);
                    float logHeight = Mathf.Log(screenSize.y / referenceResolution.y, kLogBase);
                    scale = Mathf.Pow(kLogBase, Mathf.Lerp(logWidth, logHeight, matchWidthOrHeight));
                    break;
                case ScreenMatchMode.Expand:
                    scale = Mathf.Min(screenSize.x / referenceResolution.x, screenSize.y / referenceResolution.y);
                    break;
                case ScreenMatchMode.Shrink:
                    scale = Mathf.Max(screenSize.x / referenceResolution.x, screenSize.y / referenceResolution.y);
                    break;
            }
            SetScaleFactor(scale);
            SetReferencePixelsPerUnit(referencePixelsPerUnit);
        }

        protected virtual void HandleConstantPhysicalSize()
        {
            float dpi = Screen.dpi > 0f ? Screen.dpi : fallbackScreenDPI;
            float targetDPI = 1f;
            switch (physicalUnit)
            {
                case Unit.Centimeters: targetDPI = 2.54f; break;
                case Unit.Millimeters: targetDPI = 25.4f; break;
                case Unit.Inches: targetDPI = 1f; break;
                case Unit.Points: targetDPI = 72f; break;
                case Unit.Picas: targetDPI = 6f; break;
            }
            SetScaleFactor(dpi / targetDPI);
            SetReferencePixelsPerUnit(referencePixelsPerUnit * targetDPI / defaultSpriteDPI);
        }

        protected void SetScaleFactor(float scaleFactor)
        {
            // Unity skips the write only when the value equals the previous one. This stub also
            // rewrites the canvas when its scaleFactor was changed elsewhere.
            if (scaleFactor == m_PrevScaleFactor && canvas != null && canvas.scaleFactor == scaleFactor) return;
            if (canvas != null) canvas.scaleFactor = scaleFactor;
            m_PrevScaleFactor = scaleFactor;
        }

        protected void SetReferencePixelsPerUnit(float referencePixelsPerUnit)
        {
            if (referencePixelsPerUnit == m_PrevReferencePixelsPerUnit && canvas != null && canvas.referencePixelsPerUnit == referencePixelsPerUnit) return;
            if (canvas != null) canvas.referencePixelsPerUnit = referencePixelsPerUnit;
            m_PrevReferencePixelsPerUnit = referencePixelsPerUnit;
        }
    }

    [RequireComponent(typeof(Canvas))]
    [AddComponentMenu("Event/Graphic Raycaster")]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }

        public bool ignoreReversedGraphics { get; set; } = true;
        public BlockingObjects blockingObjects { get; set; } = BlockingObjects.None;
        public LayerMask blockingMask { get; set; } = -1;

        Canvas canvas => GetComponent<Canvas>();

        public override int sortOrderPriority => canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.sortingOrder : base.sortOrderPriority;
        public override int renderOrderPriority => canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.rootCanvas.renderOrder : base.renderOrderPriority;

        public override Camera eventCamera
        {
            get
            {
                var c = canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null) return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        /// <summary>
        /// blockingObjects and blockingMask are ignored and no physics is queried, so a graphic
        /// behind 3D or 2D colliders is still hit. Unity casts physics rays here to stop at nearer
        /// colliders.
        /// </summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var c = canvas;
            if (c == null || !c.isActiveAndEnabled) return;
            var cam = eventCamera;
            Vector2 pos = eventData.position;
            if (c.renderMode != RenderMode.WorldSpace && (pos.x < 0f || pos.y < 0f || pos.x > Screen.width || pos.y > Screen.height)) return;
            if (c.renderMode == RenderMode.WorldSpace && cam == null) return;
            var root = c.rootCanvas;
            var order = Graphic.DrawOrder(root);
            var hits = new List<(Graphic g, int depth)>();
            for (int i = 0; i < order.Length; i++)
            {
                var g = order[i];
                if (!g.raycastTarget || g.canvasRenderer.cull || g.canvas != c) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, pos, cam)) continue;
                if (g.Raycast(pos, cam)) hits.Add((g, i));
            }
            hits.Sort((a, b) => b.depth.CompareTo(a.depth));
            foreach (var (g, d) in hits)
            {
                var go = g.gameObject;
                Vector3 forward = g.transform.rotation * Vector3.forward;
                Vector3 camForward = cam != null ? cam.transform.rotation * Vector3.forward : Vector3.forward;
                if (ignoreReversedGraphics && Vector3.Dot(camForward, forward) <= 0f) continue;
                float distance = 0f;
                Vector3 worldPos = g.transform.position;
                if (cam != null && c.renderMode != RenderMode.ScreenSpaceOverlay)
                {
                    // Distance is measured from the camera position along the graphic's normal,
                    // and worldPosition is the graphic's own position. Unity instead intersects
                    // the pointer's camera ray with the graphic's plane, then reports that point
                    // and the distance along the ray.
                    distance = Vector3.Dot(forward, g.transform.position - cam.transform.position);
                    if (distance < 0f) continue;
                }
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = go,
                    module = this,
                    distance = distance,
                    screenPosition = pos,
                    worldPosition = worldPos,
                    worldNormal = -forward,
                    index = resultAppendList.Count,
                    depth = d,
                    sortingLayer = c.sortingLayerID,
                    sortingOrder = c.overrideSorting || c.isRootCanvas ? c.sortingOrder : root.sortingOrder
                });
            }
        }
    }
}
