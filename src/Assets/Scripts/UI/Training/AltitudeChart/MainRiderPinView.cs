/*
 * The followed rider's pin: a fixed 39×45 view with a 19×20 icon inset by 3, covered by a
 * transparent plain button of the same size. It carries a thin black position bar whose height the
 * owner sets.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class MainRiderPinView : RiderPinViewBase
    {
        protected const int width = 39;
        protected const int height = 45;
        private const int iconWidth = 19;
        private const int iconHeight = 20;
        private const int iconInset = 3;
        
        public UIButton Button;
        private UIImage riderPositionBar;

        protected override void Initialize()
        {
            base.Initialize();
            
            Button = UIRect.Create<UIButton>(transform);
            Button.BackgroundColor = Colors.Clear;
            Sydenor.UI.Factories.ButtonFactory.SetStyle(Button, ButtonSize.Plain);
            
            riderPositionBar = UIRect.Create<UIImage>(transform, "riderPositionBar");
            riderPositionBar.Color = Colors.Black;
            riderPositionBar.Size = new Vector2(2, 2);
            // With raycasts off, the bar never takes pointer input away from the button.
            riderPositionBar.ImageComponent.raycastTarget = false;
        }

        /// <summary>
        /// The detail altitude chart sets this to 17.
        /// </summary>
        public void SetRiderPositionBarHeight(float height)
        {
            riderPositionBar.Height = height;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Resized on every layout so the clickable area always matches the pin.
            Button.Size = Size;
            riderPositionBar.Layout(0.5f, 1, 0.5f, 0, 0, 0, 0, 0);
        }

        protected override Vector2 GetSize() => new Vector2(width, height);

        protected override Vector2 GetIconSize() => new Vector2(iconWidth, iconHeight);

        protected override int GetIconInset() => iconInset;
    }
}
