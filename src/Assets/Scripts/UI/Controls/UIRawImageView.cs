/*
 * Hosts a UIRawImage child that fills the view minus Insets, passing its colour, UV rect, texture
 * and tint through. SetNativeSize works the other way round: it sizes the child from its texture
 * and then grows the view by the insets.
 */
using PeldaRia.UI.Animations;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI {
    public class UIRawImageView : UIView {
        public UIRawImage RawImage { get; private set; }

        public Color Color {
            get {
                return RawImage.Color;
            }
            set {
                RawImage.Color = value;
            }
        }

        public Rect UvRect {
            get {
                return RawImage.UvRect;
            }
            set {
                RawImage.UvRect = value;
            }
        }

        public Texture Texture {
            get {
                return RawImage.Texture;
            }
            set {
                RawImage.Texture = value;
            }
        }

        public bool Tinted {
            get {
                return RawImage.Tinted;
            }
            set {
                RawImage.Tinted = value;
            }
        }

        public Insets Insets { get; set; }

        protected override void Initialize() {
            base.Initialize();
            RawImage = Create<UIRawImage>(transform);
            Insets = PeldaRia.UI.Insets.zero;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            // Given a view 120 wide with 10 on each side, the raw image is 100 wide and placed at
            // the left and top inset.
            RawImage.Width = Width - Insets.leftRight;
            RawImage.Height = Height - Insets.topBottom;
            RawImage.Position = new Vector2(Insets.left, Insets.top);
        }
        /// <summary>
        /// set size of image to native sprite size
        /// </summary>
        public void SetNativeSize() {
            RawImage.SetNativeSize();
            // The view becomes the native image size plus the insets, which keeps the image in the
            // inset area on the next layout.
            Width = RawImage.Width + Insets.leftRight;
            Height = RawImage.Height + Insets.topBottom;
        }
    }
}
