/*
 * Creates flash messages with no parent transform and picks their background and button colours
 * from the message type. Create stores the text, type, location and timeout, adds a
 * MouseOverPointer to the hide button, and then runs SetStyle, which reads the type just assigned.
 * The warning, error and action variants are thin wrappers around Create. The action variant
 * reuses the hide button as its action button.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;
using PeldaRia.UI.FlashMessage;
using Sydenor.UI.Common;

namespace Sydenor.UI.Factories
{

    public static class FlashMessageFactory
    {

        public const float DefaultTimeout = 6f;
        public const float InfiniteTimeout = 0f;
        public const FlashMessageLocation DefaultLocation = FlashMessageLocation.Bottom;
        public const float MinHeight = 33f;
        public const float MinButtonWidth = 100f;

        public static UIFlashMessage Create(
            string text,
            FlashMessageType type = FlashMessageType.Info,
            FlashMessageLocation location = DefaultLocation,
            float timeout = DefaultTimeout
        )
        {
            // Created without a parent transform, unlike the other factories' controls.
            var flashMessage = UIRect.Create<UIFlashMessage>(null);
            flashMessage.Text = text;
            flashMessage.Type = type;
            flashMessage.Location = location;
            flashMessage.Timeout = timeout;
            flashMessage.HideButton.AddComponent<MouseOverPointer>();
            SetStyle(flashMessage);
            return flashMessage;
        }

        /// <summary>
        /// The action is wired onto the existing hide button rather than a new button. That button
        /// shows buttonText and also runs buttonAction when clicked. A null buttonAction is only
        /// noticed at click time, when the call throws NullReferenceException.
        /// </summary>
        public static UIFlashMessage CreateActionMessage(
            string text, 
            string buttonText, 
            System.Action buttonAction,
            FlashMessageLocation location = DefaultLocation,
            float timeout = DefaultTimeout
            )
        {
            // Action messages are always of type Info, so they get the black background and the
            // White25 button.
            var flashMessage = Create(text, FlashMessageType.Info, location, timeout);
            flashMessage.HideButton.Text = buttonText;
            flashMessage.HideButton.OnClick.AddListener(() => {
                buttonAction();
            });
            return flashMessage;
        }

        public static UIFlashMessage CreateWarning(
            string text,
            FlashMessageLocation location = DefaultLocation,
            float timeout = DefaultTimeout
        )
        {
            return Create(text, FlashMessageType.Warning, location, timeout);
        }

        public static UIFlashMessage CreateError(
            string text,
            FlashMessageLocation location = DefaultLocation,
            float timeout = DefaultTimeout
        )
        {
            return Create(text, FlashMessageType.Error, location, timeout);
        }

        /// <summary>
        /// Height 24 is set before ButtonFactory.SetStyle with Small. That call only sets the
        /// 12-point font and round corners, so this value stands in for ButtonFactory.GetHeight.
        /// The width is fitted last, after MinWidth 100 is in place.
        /// </summary>
        public static void SetStyle(UIFlashMessage flashMessage)
        {
            flashMessage.BackgroundColor = GetBackgroundColor(flashMessage.Type);
            flashMessage.MinHeight = MinHeight;

            LabelFactory.SetStyle(flashMessage.MessageLabel, 16);

            flashMessage.HideButton.Height = 24f;
            ButtonFactory.SetStyle(flashMessage.HideButton, ButtonSize.Small);
            flashMessage.HideButton.BackgroundColor = GetButtonColor(flashMessage.Type);
            flashMessage.HideButton.MinWidth = FlashMessageFactory.MinButtonWidth;
            flashMessage.HideButton.SetPreferredWidth();
        }

        /// <summary>
        /// Warning and Error share the orange background, and also the Black25 button in
        /// GetButtonColor, so they look the same. Unknown types get black.
        /// </summary>
        static Color GetBackgroundColor(FlashMessageType type)
        {
            switch (type) {
                case FlashMessageType.Info:
                    return Colors.Black;
                case FlashMessageType.Warning:
                    return Colors.Orange;
                case FlashMessageType.Error:
                    return Colors.Orange;
                default:
                    return Colors.Black;
            }
        }

        /// <summary>
        /// An unknown type gets a solid black button rather than a translucent one.
        /// </summary>
        static Color GetButtonColor(FlashMessageType type)
        {
            switch (type) {
                case FlashMessageType.Info:
                    return Colors.White25;
                case FlashMessageType.Warning:
                    return Colors.Black25;
                case FlashMessageType.Error:
                    return Colors.Black25;
                default:
                    return Colors.Black;
            }
        }

    }
}
