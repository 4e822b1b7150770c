/*
 * Lays out an optional image and an optional label side by side on one row, vertically centred,
 * with a gap of Space between them. The pair is shifted as a group according to
 * HorizontalAlignment. HasImage and HasLabel decide which parts take part. GetContentSize sums
 * their widths, which drives both the alignment offset in LayoutChildren and the resize in
 * TrimSize.
 */
using UnityEngine;

namespace PeldaRia.UI {
    public class UIImageLabel : UIView {

        public const float DefaultSpace = 10.0F;

        public UIImage Image { get; private set; }
        public UILabel Label { get; private set; }

        public Sprite Sprite {
            get {
                return Image.Sprite;
            }
            set {
                Image.Sprite = value;
            }
        }

        public string Text {
            get {
                return Label.Text;
            }
            set {
                Label.Text = value;
            }
        }

        /// <summary>
        /// space beetween image and text
        /// </summary>
        public float Space { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        protected override void Initialize() {
            base.Initialize();
            Image = Create<UIImage>(transform);
            // Keeps the sprite's proportions, so UIImage.TrimSize can shrink the image to match
            // them later.
            Image.PreserveAspect = true;
            Label = Create<UILabel>(transform);
            Label.HorizontalOverflow = HorizontalWrapMode.Wrap;
            Label.VerticalOverflow = VerticalWrapMode.Truncate;
            Space = DefaultSpace;
            HorizontalAlignment = HorizontalAlignment.Center;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            // Turns the alignment into a fraction of the free width. Any other value keeps 0.5.
            var alignment = 0.5F;
            switch(HorizontalAlignment) {
            case HorizontalAlignment.Left:
                alignment = 0.0F;
                break;
            case HorizontalAlignment.Center:
                alignment = 0.5F;
                break;
            case HorizontalAlignment.Right:
                alignment = 1.0F;
                break;
            }
            // For example, with Width 200 and content 120 wide, Right gives an offset of 80 and
            // Center gives 40.
            var offsetX = alignment * (Width - GetContentSize().x);

            if(HasImage) {
                Image.Layout(0.0F, 0.5F, 0.0F, 0.5F, offsetX, 0.0F, 0.0F, 0.0F);
                // The label starts from the image's right edge, so the image must be laid out
                // first.
                offsetX = Image.Right;
            }

            if(HasImage && HasLabel)
                offsetX += Space;

            if(HasLabel)
                Label.Layout(0.0F, 0.5F, 0.0F, 0.5F, offsetX, 0.0F, 0.0F, 0.0F);
        }

        protected bool HasImage {
            get {
                // A hidden part is skipped. A visible part counts if it has content or a non-zero
                // size, so an empty image with an explicit size still reserves space.
                return !Image.Hidden && (Image.Sprite != null || Image.Size != Vector2.zero);
            }
        }

        protected bool HasLabel {
            get {
                // Whitespace-only text counts as no text unless the label has been given a size.
                return !Label.Hidden && (!string.IsNullOrWhiteSpace(Label.Text) || Label.Size != Vector2.zero);
            }
        }

        private Vector2 GetContentSize() {
            float width = 0.0F;
            float height = 0.0F;

            if(HasImage) {
                width += Image.Width;
                height = Mathf.Max(height, Image.Height);
            }
            if(HasLabel) {
                width += Label.Width;
                height = Mathf.Max(height, Label.Height);
            }
            // The gap is added only between two present parts. For example, an image 40 wide and a
            // label 60 wide with Space 10 give a content width of 110.
            if(HasImage && HasLabel)
                width += Space;

            return new Vector2(width, height);
        }

        public void TrimSize() {
            // The children are trimmed before measuring, so the view's new size comes from their
            // trimmed sizes.
            Label.TrimSize();
            Image.TrimSize();
            Vector2 size = GetContentSize();
            Size = new Vector2(size.x, size.y);
        }
    }
}
