/*
 * Wraps a Unity Image component in a UIRect, passing colour, sprite, fill and aspect settings
 * straight through to it. It also adds an animated colour change, an optional shared tinted
 * material, and two ways to shrink the rect so it matches the sprite's aspect ratio. Initialize
 * creates the Image, so every other member relies on it having run first.
 */
using PeldaRia.UI.Animations;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI {

    public class UIImage : UIRect {

        /// <summary>
        /// Cached once for all UIImage instances. While Resources.Load finds nothing, it stays null
        /// and the load is retried on the next access.
        /// </summary>
        private static Material tintedSpriteMaterial;

        public Image ImageComponent { get; private set; }

        public Color Color {
            get {
                return ImageComponent.color;
            }
            set {
                ImageComponent.color = value;
            }
        }

        /// <summary>
        /// The animation starts from the current Color. It is registered under the key "Color", so
        /// it is tied to that property name in the base class's animation list.
        /// </summary>
        public void SetColorAnimated(Color color, float duration = 0.3F, Action completed = null) {
            var animation = new ColorAnimation(Color, color, duration, completed);
            AddAnimation("Color", animation);
        }

        public Sprite Sprite {
            get {
                return ImageComponent.sprite;
            }
            set {
                ImageComponent.sprite = value;
            }
        }

        /// <summary>
        /// The sprite's pixel rect is divided by the component's pixelsPerUnit. For example, a
        /// 256x128 sprite at 2 pixels per unit gives 128x64. With no sprite this is zero.
        /// </summary>
        public Vector2 NativeSize {
            get {
                if (Sprite != null)
                    return Sprite.rect.size / ImageComponent.pixelsPerUnit;
                return Vector2.zero;
            }
        }

        public Image.Type ImageType {
            get {
                return ImageComponent.type;
            }
            set {
                ImageComponent.type = value;
            }
        }
        public bool PreserveAspect {
            get {
                return ImageComponent.preserveAspect;
            }
            set {
                ImageComponent.preserveAspect = value;
            }
        }
        public float FillAmount {
            get {
                return ImageComponent.fillAmount;
            }
            set {
                ImageComponent.fillAmount = value;
            }
        }
        public Image.FillMethod FillMethod {
            get {
                return ImageComponent.fillMethod;
            }
            set {
                ImageComponent.fillMethod = value;
            }
        }

        /// <summary>
        /// Image must be white. Initially set to false
        /// </summary>
        public bool Tinted {
            // This is a reference comparison, so any other custom material reads as false.
            get {
                return ImageComponent.material == TintedSpriteMaterial;
            }
            set {
                // Turning tint off assigns a null material, which returns the Image to its default
                // material and drops any other material set before.
                ImageComponent.material = value ? TintedSpriteMaterial : null;
            }
        }

        private static Material TintedSpriteMaterial {
            get {
                if (tintedSpriteMaterial == null)
                    tintedSpriteMaterial = Resources.Load<Material>("Materials/TintedImageMaterial");
                return tintedSpriteMaterial;
            }
        }

        protected override void Initialize() {
            base.Initialize();
            ImageComponent = AddComponent<Image>();
            // Starts opaque white so the sprite shows with its own colours until Color is changed.
            ImageComponent.color = new Color(1.0F, 1.0F, 1.0F, 1.0F);
        }

        public void TrimSize() {
            // Does nothing unless a sprite is set and PreserveAspect is on.
            if(!Sprite || !PreserveAspect) return;

            float spriteAspect = Sprite.rect.width / Sprite.rect.height;
            float imageAspect = Width / Height;

            // Only the side that is too long shrinks. For example, with a 200x100 rect and a
            // 100x100 sprite, imageAspect is 2 and spriteAspect is 1, so Width becomes 200 * 1/2 =
            // 100. Equal aspects leave the size unchanged.
            if(imageAspect > spriteAspect)
                Width *= spriteAspect / imageAspect;
            else if(imageAspect < spriteAspect)
                Height *= imageAspect / spriteAspect;
        }

        public void TrimSize(float width, float height) {
            if(!Sprite || !PreserveAspect) return;
            float ratioWidth = width / Sprite.rect.width;
            float ratioHeight = height / Sprite.rect.height;
            // The smaller ratio is used so the sprite fits inside the given box. For example, a
            // 100x50 sprite in a 300x300 box gives ratios of 3 and 6, so the scale is 3 and the
            // result is 300x150.
            float scale = Mathf.Min(ratioWidth, ratioHeight);
            Width = Sprite.rect.width * scale;
            Height = Sprite.rect.height * scale;
        }

        /// <summary>
        /// set size of image to native sprite size
        /// </summary>
        public void SetNativeSize() {
            ImageComponent.SetNativeSize();
        }
    }
}
