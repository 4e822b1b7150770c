/*
 * A round workout control button: a bordered 64 by 64 background with an icon disc on top, and a
 * tooltip that shows when the pointer hovers. Initialize builds the disc, then the tooltip panel
 * as a child of the disc, then the label inside the panel. LayoutChildren sizes the tooltip from
 * the label text and places it to the left of the disc. On hover, the enter and exit handlers
 * shift the disc and fade the tooltip, but only while the button is interactable.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Training.Controls
{
    public class WorkoutControlButton : UIButton
    {
        /// <summary>
        /// Public so other layouts can size around the button. It matches the 64 that
        /// WorkoutControlsView uses for its column width and row height.
        /// </summary>
        public const float ButtonSize = 64f;
        
        private const float IconSize = 32f;

        private const float HoverAnimationDuration = 0.05f;
        
        /// <summary>
        /// The icon disc drawn over the bordered background. The tooltip is its child, so the
        /// tooltip moves with it on hover.
        /// </summary>
        private UIImageView foreground;
        private UIView tooltipView;
        private UILabel tooltipLabel;

        public bool Interactable
        {
            get => ButtonComponent.interactable;
            set
            {
                if (value == ButtonComponent.interactable) return;
                
                // Exit has to run before interactable is cleared, because OnPointerExit returns
                // early once the button is not interactable. In the other order, a hovered button
                // would stay shifted with its tooltip still showing.
                if (!value)
                    OnPointerExit(null);
                
                ButtonComponent.interactable = value;
                foreground.BackgroundColor = value ? Colors.Workouts.White : Colors.Workouts.White24;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            Size = new Vector2(ButtonSize, ButtonSize);
            // A corner radius of 32 on a 64 by 64 rect makes the button fully round.
            SetCornerRadius(IconSize);
            BackgroundColor = Colors.Workouts.Black16;
            BorderWidth = 1f;
            BorderColor = Colors.Workouts.White64;

            foreground = UIRect.Create<UIImageView>(transform);
            foreground.Size = new Vector2(ButtonSize, ButtonSize);
            foreground.SetCornerRadius(IconSize);
            foreground.BackgroundColor = Colors.Workouts.White;
            foreground.Image.Color = Colors.Workouts.Black;
            // A 16 inset on each side leaves the 32 by 32 icon area that IconSize names.
            foreground.Insets = new Insets(16f);

            tooltipView = UIRect.Create<UIView>(foreground.transform);
            tooltipView.BackgroundColor = Colors.Workouts.Black40;
            tooltipView.SetCornerRadius(4f);
            tooltipView.RaycastTarget = false;
            // The tooltip starts hidden and ignores raycasts, so it never takes hover or clicks
            // from the button.
            tooltipView.Alpha = 0f;
            
            tooltipLabel = LabelFactory.Create(tooltipView.transform, 16, Fonts.Workouts.Roboto400);
            tooltipLabel.Color = Colors.Workouts.White;

            this.AddComponent<MouseOverPointer>();
        }

        public void SetIcon(Sprite sprite)
        {
            foreground.Sprite = sprite;
        }

        public void SetTooltipText(string text)
        {
            tooltipLabel.Text = text;
            // The label is trimmed to fit its text, so LayoutChildren can size the tooltip from
            // the label's width.
            tooltipLabel.TrimSize();
        }

        protected override void LayoutChildren()
        {
            // A label 80 wide gives a tooltip 96 by 32, which leaves 8 on each side of the text.
            tooltipView.Size = new Vector2(tooltipLabel.Width + 16f, IconSize);
            
            tooltipLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
            tooltipView.Layout(0f, 0.5f, 1f, 0.5f, 0f, 0f, 0f, 0f);
            // Puts the tooltip's right edge 16 to the left of the disc.
            tooltipView.Right = foreground.Left - 16f;
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            if (!Interactable) return;
            
            // The disc shifts 8 along y, and the tooltip fades in over the same 0.05 seconds.
            foreground.SetPositionAnimated(new Vector2(0f, -8f), HoverAnimationDuration);
            tooltipView.SetAlphaAnimated(1f, HoverAnimationDuration);
        }
        
        public override void OnPointerExit(PointerEventData eventData)
        {
            if (!Interactable) return;
            
            foreground.SetPositionAnimated(Vector2.zero, HoverAnimationDuration);
            tooltipView.SetAlphaAnimated(0f, HoverAnimationDuration);
        }
    }
}
