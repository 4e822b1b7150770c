/*
 * Draws a horizontal bar whose dark fill child covers the fraction Value of the width, starting
 * from the left edge over a grey background. Setting Value requests a layout, and LayoutChildren
 * resizes the fill.
 */
using UnityEngine;

namespace PeldaRia.UI {
    public class UIProgressBar : UIView {

        private float value;

        public UIView FillView { get; private set; }

        public float Value {
            get {
                return value;
            }
            set {
                this.value = value;
                NeedsLayoutChildren = true;
            }
        }

        protected override void Initialize() {
            base.Initialize();
            BackgroundColor = new Color(0.68F, 0.68F, 0.68F);
            FillView = Create<UIView>(transform, "FillView");
            FillView.BackgroundColor = new Color(0.1F, 0.1F, 0.1F);
            Size = new Vector2(160.0F, 20.0F);
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            // Value is used as given. For example, 0.25 on the default width of 160 gives a fill
            // 40 wide.
            FillView.Width = Value * Width;
            FillView.Height = Height;
            FillView.Layout(0.0F, 0.5F, 0.0F, 0.5F, 0.0F, 0.0F, 0.0F, 0.0F);
        }
    }
}
