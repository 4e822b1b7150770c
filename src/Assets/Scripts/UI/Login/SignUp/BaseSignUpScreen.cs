/*
 * Shared base for the sign-up screens: Initialize builds a background image, a dark overlay and
 * the logo, and LayoutChildren positions them on every layout pass, so both steps depend on the
 * fields Initialize fills. Subclasses build their own forms on top. They take continue and back
 * buttons, toggle-bar styling and a helper for clearing input errors from this class. They also
 * take the shared height, spacing and padding constants, so sign-up forms line up with each other.
 */
using Sydenor.Backend.Login;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ToggleBar;
using PeldaRia.UI.Util;

using UnityEngine;
using UnityEngine.Events;


namespace Sydenor.UI.Login.SignUp
{


    public class BaseSignUpScreen : BaseScreen
    {
        private const string BackgroundImagePath = "Images/Backgrounds/background_login";
        private const string SydenorLogoPath = "Images/logoSydenorInverted";

        /// <summary>
        /// Used as the height of both shared buttons, and exposed so subclasses can give their
        /// input fields the same height.
        /// </summary>
        protected const float InputHeight = 48;
        protected const int Spacing = 16;
        protected const int SpacingWithErrorMessage = 24;
        protected const int Padding = 20;

        protected UIRawImage sydenorLogo;
        protected UIRawImage backgroundImage;
        protected UIView overlayView;

        protected override void Initialize()
        {
            base.Initialize();

            backgroundImage = UIRect.Create<UIRawImage>(transform);
            backgroundImage.Texture = Resources.Load<Texture2D>(BackgroundImagePath);

            overlayView = UIRect.Create<UIView>(transform);
            overlayView.BackgroundColor = Colors.Black64;

            sydenorLogo = UIRect.Create<UIRawImage>(transform);
            sydenorLogo.Texture = Resources.Load<Texture2D>(SydenorLogoPath);
            sydenorLogo.Size = new Vector2(126, 32);
        }

        protected UIButton CreateContinueButton(Transform parent)
        {
            UIButton button = ButtonFactory.CreateGreen(parent, I18n.General.Get("continueButton").ToUpper());
            button.name = "continueButton";
            button.Height = InputHeight;
            return button;
        }

        protected UIButton CreateBackButton(Transform parent)
        {
            UIButton button = ButtonFactory.CreateWithBorder(parent, I18n.General.Get("backButton").ToUpper(), Colors.Black50, Colors.White, Colors.White);
            button.name = "backButton";
            button.Height = InputHeight;
            return button;
        }

        /// <summary>
        /// Styles every item once at call time, then registers a listener that recolours labels on
        /// each value change. Label colours are therefore not set here until the first
        /// OnValueChanged fires.
        /// </summary>
        protected void SetToggleBarStyle(UIToggleBar toggleBar)
        {
            toggleBar.Height = 32;
            toggleBar.SetCornerRadius(16);

            // s is compared with each item index, so the item whose index equals s gets a white
            // label and all other text items get black.
            toggleBar.OnValueChanged.AddListener(s =>
            {
                for (int i = 0; i < toggleBar.ItemCount; i++)
                {
                    // Items that are not text items are skipped, so mixed bars do not throw.
                    UIToggleBarTextItem textItem = toggleBar.GetItem(i) as UIToggleBarTextItem;

                    if (textItem == null)
                    {
                        continue;
                    }

                    textItem.Label.Color = i == s ? Colors.White : Colors.Black;
                }
            });

            for (int i = 0; i < toggleBar.ItemCount; i++)
            {
                UIToggleBarItem item = toggleBar.GetItem(i);
                item.Background.BackgroundColor = Colors.Black25;
                item.Foreground.BackgroundColor = Colors.Blue;

                UIToggleBarTextItem textItem = item as UIToggleBarTextItem;

                if (textItem != null)
                {
                    textItem.Label.FontSize = 14;
                }
            }
        }

        /// <summary>
        /// Clears the error only while the field has focus and currently shows one. The layout flag
        /// is raised because error state can change spacing, for example Spacing versus
        /// SpacingWithErrorMessage.
        /// </summary>
        protected void RemoveErrorIfFocused(UIErrorHighlightedInputField input)
        {
            if (input.IsFocused && input.HasError)
            {
                input.SetError(false);
                NeedsLayoutChildren = true;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            backgroundImage.SetImageSizeToFill(Width, Height);
            backgroundImage.Center = Size / 2;

            // The overlay copies the background's size and centre rather than the screen's, so it
            // covers exactly the filled image.
            overlayView.Size = backgroundImage.Size;
            overlayView.Center = backgroundImage.Center;

            sydenorLogo.Layout(0.5f, 0f, 0.5f, 0f, 0, 32, 0, 0);
        }
    }
}
