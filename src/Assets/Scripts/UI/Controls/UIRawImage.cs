/*
 * Wraps a Unity RawImage component in a UIRect, showing a texture through a UV sub-rectangle. It
 * mirrors UIImage's colour animation and tinted material, and computes a native size from the
 * texture and UV rect. Initialize must run first, because every member goes through
 * RawImageComponent.
 */
using PeldaRia.UI.Animations;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI {
    public class UIRawImage : UIRect {
        /// <summary>
        /// A separate cache from the one in UIImage, loaded from the same resource path on first
        /// use.
        /// </summary>
        private static Material tintedSpriteMaterial;

        public RawImage RawImageComponent { get; private set; }

        public Color Color {
            get {
                return RawImageComponent.color;
            }
            set {
                RawImageComponent.color = value;
            }
        }

        public void SetColorAnimated(Color color, float duration = 0.3F, Action completed = null) {
            var animation = new ColorAnimation(Color, color, duration, completed);
            // Animates from the current colour and registers under the key "Color".
            AddAnimation("Color", animation);
        }

        public Rect UvRect {
            get {
                return RawImageComponent.uvRect;
            }
            set {
                RawImageComponent.uvRect = value;
            }
        }

        public Texture Texture {
            get {
                return RawImageComponent.texture;
            }
            set {
                RawImageComponent.texture = value;
            }
        }

        public Vector2 NativeSize {
            get {
                if(Texture != null) {
                    // Only the visible UV fraction of the texture counts. For example, a 512x256
                    // texture with a UV rect 0.5 wide and 1 high gives 256x256, after rounding to
                    // whole pixels. With no texture this is zero.
                    var width = Texture.width * UvRect.width;
                    var height = Texture.height * UvRect.height;
                    var nativeSize = new Vector2(width, height);
                    nativeSize.x = Mathf.RoundToInt(nativeSize.x);
                    nativeSize.y = Mathf.RoundToInt(nativeSize.y);
                    return nativeSize;
                }
                return Vector2.zero;
            }
        }

        public bool Tinted {
            get {
                return RawImageComponent.material == TintedSpriteMaterial;
            }
            set {
                // Clearing tint assigns a null material, which also drops any other material that
                // was set.
                RawImageComponent.material = value ? TintedSpriteMaterial : null;
            }
        }

        private static Material TintedSpriteMaterial {
            get {
                if(tintedSpriteMaterial == null)
                    tintedSpriteMaterial = Resources.Load<Material>("Materials/TintedImageMaterial");
                return tintedSpriteMaterial;
            }
        }

        protected override void Initialize() {
            base.Initialize();
            RawImageComponent = AddComponent<RawImage>();
        }
        /// <summary>
        /// set size of image to native sprite size
        /// </summary>
        public void SetNativeSize() {
            RawImageComponent.SetNativeSize();
        }
    }
}
