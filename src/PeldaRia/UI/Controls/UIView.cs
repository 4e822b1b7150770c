using PeldaRia.UI.Animations;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// Represents UI view: a rectangle with a background, rounded corners, border and optional masking of children.
    /// </summary>
    public class UIView : UIRect
    {
        #region Fields
        private static readonly Dictionary<string, Sprite> roundedSprites = new Dictionary<string, Sprite>();

        private Vector4 cornerRadius;
        private float borderWidth;
        private Color borderColor = Color.white;
        private UIImage border;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the background image component.
        /// </summary>
        public Image ImageComponent { get; private set; }

        /// <summary>
        /// Gets the mask component, created when children are masked first.
        /// </summary>
        public Mask MaskComponent { get; private set; }

        /// <summary>
        /// Gets or sets the background color. Clear by default.
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                return ImageComponent.color;
            }

            set
            {
                ImageComponent.color = value;
            }
        }

        /// <summary>
        /// Gets or sets the corner radii: x top left, y top right, z bottom right, w bottom left.
        /// A radius is limited to the half of the shorter side.
        /// </summary>
        public Vector4 CornerRadius
        {
            get
            {
                return cornerRadius;
            }

            set
            {
                if (cornerRadius == value)
                {
                    return;
                }

                cornerRadius = value;
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// Gets or sets the border width. No border by default.
        /// </summary>
        public float BorderWidth
        {
            get
            {
                return borderWidth;
            }

            set
            {
                if (borderWidth == value)
                {
                    return;
                }

                borderWidth = value;
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// Gets or sets the border color.
        /// </summary>
        public Color BorderColor
        {
            get
            {
                return borderColor;
            }

            set
            {
                borderColor = value;
                if (border != null)
                {
                    border.Color = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets if the children are clipped by the background shape.
        /// </summary>
        public bool MaskChildren
        {
            get
            {
                return MaskComponent != null && MaskComponent.enabled;
            }

            set
            {
                if (MaskComponent == null)
                {
                    if (!value)
                    {
                        return;
                    }

                    MaskComponent = AddComponent<Mask>();
                }

                MaskComponent.enabled = value;
            }
        }

        /// <summary>
        /// Gets or sets if the view receives pointer events.
        /// </summary>
        public bool RaycastTarget
        {
            get
            {
                return ImageComponent.raycastTarget;
            }

            set
            {
                ImageComponent.raycastTarget = value;
            }
        }
        #endregion

        #region Public API
        /// <summary>
        /// Sets the same radius to all corners. float.MaxValue rounds the shorter side fully.
        /// </summary>
        /// <param name="radius">Corner radius.</param>
        public void SetCornerRadius(float radius)
        {
            CornerRadius = Vector4.one * radius;
        }

        /// <summary>
        /// Sets the target background color with default duration.
        /// </summary>
        /// <param name="color">Target color.</param>
        /// <param name="duration">Duration.</param>
        /// <param name="completed">Completion block.</param>
        public void SetBackgroundColorAnimated(Color color, float duration = 0.3f, Action completed = null)
        {
            var animation = new ColorAnimation(BackgroundColor, color, duration, completed);
            AddAnimation("BackgroundColor", animation);
        }

        /// <summary>
        /// Creates a sliced sprite of a rounded rectangle, filled when the border size is 0, else only its border.
        /// </summary>
        /// <param name="radius">Corner radii: x top left, y top right, z bottom right, w bottom left.</param>
        /// <param name="borderSize">Border size in pixels, 0 for a filled shape.</param>
        /// <returns>White sprite to be tinted.</returns>
        public static Sprite CreateRoundedSprite(Vector4 radius, float borderSize)
        {
            int topLeft = Mathf.RoundToInt(Mathf.Clamp(radius.x, 0, MaxSpriteRadius));
            int topRight = Mathf.RoundToInt(Mathf.Clamp(radius.y, 0, MaxSpriteRadius));
            int bottomRight = Mathf.RoundToInt(Mathf.Clamp(radius.z, 0, MaxSpriteRadius));
            int bottomLeft = Mathf.RoundToInt(Mathf.Clamp(radius.w, 0, MaxSpriteRadius));
            int borderPixels = Mathf.CeilToInt(Mathf.Clamp(borderSize, 0, MaxSpriteRadius));

            string key = $"{topLeft},{topRight},{bottomRight},{bottomLeft},{borderPixels}";
            if (roundedSprites.TryGetValue(key, out Sprite cached) && cached != null)
            {
                return cached;
            }

            int left = Mathf.Max(topLeft, bottomLeft, borderPixels);
            int right = Mathf.Max(topRight, bottomRight, borderPixels);
            int top = Mathf.Max(topLeft, topRight, borderPixels);
            int bottom = Mathf.Max(bottomLeft, bottomRight, borderPixels);
            int width = left + right + 1;
            int height = top + bottom + 1;

            var texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Bilinear;

            var pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // texture rows go from the bottom up
                    var point = new Vector2(x + 0.5f, height - y - 0.5f);
                    float alpha = Coverage(point, width, height, topLeft, topRight, bottomRight, bottomLeft, 0);
                    if (borderPixels > 0)
                    {
                        float inner = Coverage(point, width, height, topLeft, topRight, bottomRight, bottomLeft, borderPixels);
                        alpha = Mathf.Clamp01(alpha - inner);
                    }

                    pixels[y * width + x] = new Color(1, 1, 1, alpha);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();

            var sprite = Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 100f, 0,
                SpriteMeshType.FullRect, new Vector4(left, bottom, right, top));
            roundedSprites[key] = sprite;
            return sprite;
        }
        #endregion

        #region Protected API
        /// <summary>
        /// Largest corner radius drawn into a sprite; the sliced image scales larger corners down to the view.
        /// </summary>
        private const float MaxSpriteRadius = 256;

        protected override void Initialize()
        {
            base.Initialize();
            ImageComponent = AddComponent<Image>();
            ImageComponent.color = Color.clear;
            ImageComponent.type = Image.Type.Sliced;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            UpdateShape();
        }
        #endregion

        #region Private methods
        private void UpdateShape()
        {
            Vector4 radius = GetClampedRadius();
            ImageComponent.sprite = radius == Vector4.zero ? null : CreateRoundedSprite(radius, 0);

            if (borderWidth <= 0)
            {
                if (border != null)
                {
                    border.Hidden = true;
                }

                return;
            }

            if (border == null)
            {
                border = Create<UIImage>(transform, "Border");
                border.ImageComponent.type = Image.Type.Sliced;
                border.ImageComponent.raycastTarget = false;
                border.Color = borderColor;
            }

            border.Hidden = false;
            border.Sprite = CreateRoundedSprite(radius, borderWidth);
            border.Size = Size;
            border.Position = Vector2.zero;
            border.SetAsLastSibling();
        }

        private Vector4 GetClampedRadius()
        {
            float max = 0.5f * Mathf.Min(Width, Height);
            return new Vector4(
                Mathf.Min(cornerRadius.x, max),
                Mathf.Min(cornerRadius.y, max),
                Mathf.Min(cornerRadius.z, max),
                Mathf.Min(cornerRadius.w, max));
        }

        /// <summary>
        /// Part of the pixel at the point (top-down coordinates) that lies inside the rounded rectangle shrunk by the inset.
        /// </summary>
        private static float Coverage(Vector2 point, int width, int height,
            float topLeft, float topRight, float bottomRight, float bottomLeft, float inset)
        {
            float minX = inset;
            float minY = inset;
            float maxX = width - inset;
            float maxY = height - inset;

            if (point.x < minX - 0.5f || point.x > maxX + 0.5f || point.y < minY - 0.5f || point.y > maxY + 0.5f)
            {
                return 0;
            }

            float edge = Mathf.Clamp01(Mathf.Min(point.x - minX, maxX - point.x, point.y - minY, maxY - point.y) + 0.5f);

            Vector2 center;
            float radius = Mathf.Max(topLeft - inset, 0);
            if (point.x < minX + radius && point.y < minY + radius)
            {
                center = new Vector2(minX + radius, minY + radius);
                return Mathf.Clamp01(radius - Vector2.Distance(point, center) + 0.5f);
            }

            radius = Mathf.Max(topRight - inset, 0);
            if (point.x > maxX - radius && point.y < minY + radius)
            {
                center = new Vector2(maxX - radius, minY + radius);
                return Mathf.Clamp01(radius - Vector2.Distance(point, center) + 0.5f);
            }

            radius = Mathf.Max(bottomRight - inset, 0);
            if (point.x > maxX - radius && point.y > maxY - radius)
            {
                center = new Vector2(maxX - radius, maxY - radius);
                return Mathf.Clamp01(radius - Vector2.Distance(point, center) + 0.5f);
            }

            radius = Mathf.Max(bottomLeft - inset, 0);
            if (point.x < minX + radius && point.y > maxY - radius)
            {
                center = new Vector2(minX + radius, maxY - radius);
                return Mathf.Clamp01(radius - Vector2.Distance(point, center) + 0.5f);
            }

            return edge;
        }
        #endregion
    }
}
