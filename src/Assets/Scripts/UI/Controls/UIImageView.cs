/*
 * Hosts a single UIImage inside a view and keeps it filling the view minus Insets. Colour, sprite,
 * type, aspect and tint settings are passed through to that child. The sizing methods work the
 * other way round: they size the child image first and then grow the view by the insets, so after
 * a layout pass the image sits exactly in the inset area.
 */
using PeldaRia.UI.Animations;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI {
    public class UIImageView : UIView {
        public UIImage Image { get; private set; }

        /// <summary>
        /// Image color. White by default
        /// </summary>
        public Color Color {
            get {
                return Image.Color;
            }
            set {
                Image.Color = value;
            }
        }

        public void SetColorAnimated(Color color, float duration = 0.3F, Action completed = null) {
            Image.SetColorAnimated(color, duration, completed);
        }

        public Sprite Sprite {
            get {
                return Image.Sprite;
            }
            set {
                Image.Sprite = value;
            }
        }

        public Image.Type ImageType {
            get {
                return Image.ImageType;
            }
            set {
                Image.ImageType = value;
            }
        }

        public bool PreserveAspect {
            get {
                return Image.PreserveAspect;
            }
            set {
                Image.PreserveAspect = value;
            }
        }

        public bool Tinted {
            get {
                return Image.Tinted;
            }
            set {
                Image.Tinted = value;
            }
        }

        public Insets Insets { get; set; }

        protected override void Initialize() {
            base.Initialize();
            Image = Create<UIImage>(transform);
            // With aspect preserved, TrimSize on the child can shrink it to the sprite's
            // proportions.
            Image.PreserveAspect = true;
            Insets = PeldaRia.UI.Insets.zero;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            // The image takes the view size minus the insets and is placed at the left and top
            // inset. For example, a 120x80 view with 10 on each side gives a 100x60 image at (10,
            // 10).
            Image.Width = Width - Insets.leftRight;
            Image.Height = Height - Insets.topBottom;
            Image.Position = new Vector2(Insets.left, Insets.top);
        }

        public void TrimSize() {
            Image.TrimSize();
            Width = Image.Width + Insets.leftRight;
            Height = Image.Height + Insets.topBottom;
        }

        public void TrimSize(float width, float height) {
            // The box is shrunk by the insets before fitting and then grown back. For example, a
            // box 110 wide with leftRight 10 lets the image use 100, and the view ends up the
            // image width plus 10.
            Image.TrimSize(width - Insets.leftRight, height - Insets.topBottom);
            Width = Image.Width + Insets.leftRight;
            Height = Image.Height + Insets.topBottom;
        }

        /// <summary>
        /// set size of image to native sprite size
        /// </summary>
        public void SetNativeSize() {
            Image.SetNativeSize();
            // The view is resized from the image's new native size, so the two stay consistent
            // until the next layout.
            Width = Image.Width + Insets.leftRight;
            Height = Image.Height + Insets.topBottom;
        }
    }
}
