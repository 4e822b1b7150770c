/*
 * Category tile button with a rounded, clipped background image loaded from a URL and the category
 * name near the bottom edge. Selected tints the background yellow, and it tints white when not
 * selected.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.ChangeRoute.Categories
{
    public class CategoryView : UIButton
    {
        private UICachedRawImageView backgroundImageView;

        private bool selected;
        public bool Selected
        {
            get => selected;
            set
            {
                selected = value;
                backgroundImageView.Color = selected ? Colors.Yellow : Colors.White;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            AddComponent<MouseOverPointer>();
            
            this.SetCornerRadius(16);
            // MaskChildren clips the background image to the 16 px rounded corners.
            this.MaskChildren = true;

            backgroundImageView = UIRect.Create<UICachedRawImageView>(transform, "backgroundImageView");
            
            LabelFactory.SetStyle(Label, 16, FontTypeFace.Proportional);
            Label.Color = Colors.Black;
            // Moved last among its siblings so that the background image created above does not
            // cover the label.
            Label.transform.SetAsLastSibling();

            // Runs after the background exists, because the Selected setter writes its colour.
            Selected = false;
        }

        public void SetCategoryName(string categoryName)
        {
            Label.Text = categoryName;
            Label.TrimSize();
            
            NeedsLayoutChildren = true;
        }

        public void SetCategoryLogo(string url)
        {
            backgroundImageView.Url = url;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            backgroundImageView.Size = Size;
            backgroundImageView.Position = new Vector2(0, 0);

            var centerX = Width * 0.5f;

            Label.CenterX = centerX;
            // Places the label's bottom edge 5 px above the tile's bottom edge.
            Label.Top = Height - Label.Height - 5;
        }
    }
}
