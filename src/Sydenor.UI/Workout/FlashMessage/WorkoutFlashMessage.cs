/*
 * Shows a toast-style notice with a type-coloured icon, a text label and an optional action
 * button, sized to its content. Set fills the icon, text and button. TrimSize then measures the
 * message: it keeps one 72-high line or wraps the text at a fixed maximum width. Show and Hide
 * pass the view to the scene's WorkoutFlashMessagesController. The button's Active flag is shared
 * state: it decides the measured width and whether the message hides itself after a timeout.
 */
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using System;
using UnityEngine;

namespace Sydenor.UI.Workout.FlashMessage
{
    public class WorkoutFlashMessage : UIView
    {
        /// <summary>
        /// Messages without a button hide themselves after this delay; Show passes it to Invoke as
        /// 5 float seconds.
        /// </summary>
        private static readonly TimeSpan HideTimeout = TimeSpan.FromSeconds(5);

        private const string InfoIconPath = "Images/Workouts/Icons/icon-info";
        private const string WarningIconPath = "Images/Workouts/Icons/icon-warning";
        private const string ErrorIconPath = "Images/Workouts/Icons/icon-error";

        /// <summary>
        /// One-line height, and the widest the message may grow; past MaxWidth, TrimSize switches
        /// to wrapped text.
        /// </summary>
        private const int DefaultHeight = 72;
        private const int MaxWidth = 757;

        /// <summary>
        /// Horizontal budget: text starts 72 from the left, leaving room for the icon placed at
        /// Spacing. Without a button, 24 of padding follows the text; with one, Spacing sits on
        /// each side of the button.
        /// </summary>
        private const int TextLeftOffset = 72;
        private const int TextRightOffset = 24;
        private const int Spacing = 16;
        private const int ButtonHeight = 40;

        private UIImage icon;
        private UILabel label;
        private UIButton button;

        private Color InfoColor => Colors.Workouts.Malachite;
        private Color WarningColor => Colors.Workouts.Jonquil;
        private Color ErrorColor => Colors.Workouts.ImperialRed;

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Workouts.White;
            SetCornerRadius(8);

            icon = Create<UIImage>(transform);
            icon.name = nameof(icon);

            label = Factories.LabelFactory.Create(
                transform,
                20,
                Fonts.Workouts.Roboto500);
            label.name = nameof(label);
            label.Color = Colors.Workouts.Black;

            button = Factories.ButtonFactory.Workouts.Create(
                transform,
                string.Empty,
                null,
                Factories.ButtonSize.Plain,
                Factories.ButtonFactory.Workouts.ButtonStyle.Plain,
                IconPosition.Left);
            button.Height = ButtonHeight;
            button.LeftInset = Spacing;
            button.RightInset = Spacing;
            button.Label.FontSize = Spacing;
            button.Label.Font = Fonts.Workouts.Roboto700;
            button.name = nameof(button);
            // Hidden until SetButton enables it; this flag later decides the auto-hide in Show and
            // the width in GetWidth.
            button.Active = false;
        }

        /// <summary>
        /// Call before TrimSize so the text and button state are in place for measuring; a null or
        /// empty buttonText leaves the button hidden, so the message will auto-hide.
        /// </summary>
        public void Set(FlashMessageType messageType, string text, string buttonText = null, Action buttonClickAction = null)
        {
            SetIcon(messageType);
            label.Text = text;
            if (!string.IsNullOrEmpty(buttonText))
            {
                SetButton(buttonText, messageType, buttonClickAction);
            }
        }

        /// <summary>
        /// Only button-less messages schedule Hide, so a message with a button stays up until the
        /// button is clicked or Hide is called.
        /// </summary>
        public void Show()
        {
            FindObjectOfType<WorkoutFlashMessagesController>().ShowFlashMessage(this);
            if (!button.Active)
            {
                Invoke(nameof(Hide), (float)HideTimeout.TotalSeconds);
            }
        }

        public void Hide()
        {
            FindObjectOfType<WorkoutFlashMessagesController>()
                .HideFlashMessage(this);
        }

        private void SetButton(string buttonLabelText, FlashMessageType messageType, Action buttonClickAction)
        {
            button.Active = true;
            button.Label.Text = buttonLabelText;
            // White text on the red Error fill, black text on the Info and Warning fills.
            button.Label.Color = messageType == FlashMessageType.Error
                ? Colors.Workouts.White
                : Colors.Workouts.Black;
            button.BackgroundColor = GetBackgroundColor(messageType);

            // A click runs the caller's action, if any, and then dismisses the message.
            button.OnClick.AddListener(() =>
            {
                buttonClickAction?.Invoke();
                Hide();
            });
        }

        private void SetIcon(FlashMessageType messageType)
        {
            switch (messageType)
            {
                case FlashMessageType.Info:
                    icon.Sprite = Resources.Load<Sprite>(InfoIconPath);
                    icon.Color = InfoColor;
                    break;
                case FlashMessageType.Warning:
                    icon.Sprite = Resources.Load<Sprite>(WarningIconPath);
                    icon.Color = WarningColor;
                    break;
                case FlashMessageType.Error:
                    icon.Sprite = Resources.Load<Sprite>(ErrorIconPath);
                    icon.Color = ErrorColor;
                    break;
                // An unknown type keeps whatever sprite and colour the icon already had.
                default:
                    break;
            }
            // The icon is drawn at half its sprite's native size, e.g. a 48x48 sprite shows as
            // 24x24.
            icon.Size = icon.NativeSize / 2;
        }

        private Color GetBackgroundColor(FlashMessageType messageType)
        {
            switch (messageType)
            {
                case FlashMessageType.Info:
                    return InfoColor;
                case FlashMessageType.Warning:
                    return WarningColor;
                case FlashMessageType.Error:
                    return ErrorColor;
                default:
                    return Colors.Workouts.Black;
            }
        }

        /// <summary>
        /// One-line width: 72 + label + 24 without a button, e.g. 72 + 300 + 24 = 396; with a
        /// 120-wide button it is 72 + 300 + 32 + 120 = 524.
        /// </summary>
        private float GetWidth()
        {
            float width = 0;
            width += TextLeftOffset;
            width += label.Width;
            if (!button.Active) return width + TextRightOffset;

            width += Spacing * 2;
            width += button.Width;

            return width;
        }

        /// <summary>
        /// Wraps the label to the given width and fixes the width at MaxWidth, with Spacing above
        /// and below the text, e.g. a 60-high label gives a height of 92.
        /// </summary>
        private void ResizeToFitMaxWidth(float spaceForText)
        {
            label.TrimSize(spaceForText);
            Size = new Vector2(MaxWidth, label.Height + Spacing * 2);
        }

        public void TrimSize()
        {
            // The button is measured first because GetWidth reads its width.
            if (button.Active) button.SetPreferredWidth();
            
            label.TrimSize();

            float width = GetWidth();
            // Too wide for one line: the text gets what remains of 757 after the left offset, two
            // spacings and the button.
            if (width > MaxWidth)
            {
                ResizeToFitMaxWidth(MaxWidth - TextLeftOffset - Spacing * 2 - button.Width);
                return;
            }
            Size = new Vector2(width, DefaultHeight);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The icon sits Spacing from the left edge and the label at TextLeftOffset, both
            // vertically centred; the button follows the label after a gap of Spacing.
            icon.Layout(0, 0.5f, 0, 0.5f, Spacing, 0, 0, 0);
            label.Layout(0, 0.5f, 0, 0.5f, TextLeftOffset, 0, 0, 0);

            button.CenterY = label.CenterY;
            button.Left = label.Right + Spacing;
        }
    }
}
