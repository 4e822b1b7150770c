/*
 * Base for card buttons with a hover lift, built from a dark rounded background carrying a rounded
 * foreground panel of the same size. On pointer enter the foreground animates wider and shifts by
 * (-8, -16), and its border takes ForegroundBorderColor. Pointer exit animates it back and clears
 * the border, while a click snaps it back without animation. Subclasses supply the border
 * thickness and both border colors.
 */
using PeldaRia.UI;
using PeldaRia.UI.Events;
using Sydenor.UI.Common;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Workout.Common
{
    public abstract class UICard : UIButton
    {
        private const float HoverOffset = 16f;
        private const float HoverAnimationDuration = 0.05f;

        protected UIView foreground;
        protected MouseOverPointer mouseOverPointer;

        public abstract float BorderThickness { get; }

        public abstract UnityEngine.Color BackgroundBorderColor { get; }

        public abstract UnityEngine.Color ForegroundBorderColor { get; }

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Workouts.Black;
            // The same value is the corner radius of both layers.
            SetCornerRadius(HoverOffset);

            BorderColor = BackgroundBorderColor;
            BorderWidth = BorderThickness;
            foreground = Create<UIView>(transform, "foreground");
            foreground.BackgroundColor = Colors.Workouts.Surface;
            foreground.SetCornerRadius(HoverOffset);
            foreground.BorderWidth = BorderThickness;
            foreground.BorderColor = Colors.Clear;
            mouseOverPointer = this.AddComponent<MouseOverPointer>();
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            // The width grows by HoverOffset; for example, a 200-wide card scales by 216/200 =
            // 1.08.
            var horizontalScale = (Size.x + HoverOffset) / Size.x;
            foreground.SetScaleAnimated(new UnityEngine.Vector3(horizontalScale, 1f), HoverAnimationDuration);
            foreground.SetPositionAnimated(new UnityEngine.Vector2(-8f, -16f), HoverAnimationDuration);
            foreground.BorderColor = ForegroundBorderColor;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            foreground.SetScaleAnimated(new UnityEngine.Vector3(1f, 1f, 1f), HoverAnimationDuration);
            foreground.SetPositionAnimated(UnityEngine.Vector2.zero, HoverAnimationDuration);
            foreground.BorderColor = Colors.Clear;
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            // The reset is instant rather than animated.
            foreground.SetScale(1);
            foreground.Position = UnityEngine.Vector2.zero;
            foreground.BorderColor = Colors.Clear;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Resetting the position here keeps the foreground aligned with the card after a
            // resize.
            foreground.Size = Size;
            foreground.Position = new UnityEngine.Vector2(0, 0);
        }
    }
}
