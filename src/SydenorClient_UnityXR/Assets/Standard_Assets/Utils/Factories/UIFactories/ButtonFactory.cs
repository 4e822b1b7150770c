/*
 * Builds the project's buttons in code. Every colour variant calls the shared Create, which makes
 * a UIButton under the given parent, sizes it from ButtonSize and ButtonStyle, sets the text and
 * icon, and adds a MouseOverPointer; the variant then only recolours the background and label.
 * CreateWithBorder, CreateIconButton and CreateSocials build other button types with their own
 * sizing. SetStyle and GetHeight are also called by other factories to style controls they create.
 * The nested Workouts class repeats the pattern with its own constants, its own two-value
 * ButtonStyle, per-size insets, spacing, fonts and corner radii, and a styler for dialog action
 * buttons.
 */
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using Sydenor.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Workout.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Factories
{

   public static class ButtonFactory
    {

        /// <summary>
        /// GetHeight returns these for Small, Plain and Large. SmallHeight and SmallWidth are also
        /// the logo and button sides in CreateSocials.
        /// </summary>
        public const float SmallHeight = 24f;
        public const float PlainHeight = 44f;
        public const float LargeHeight = 90f;
        /// <summary>
        /// Floor for the width of buttons from Create and CreateWithBorder, so a short label still
        /// gives a button at least 148 wide.
        /// </summary>
        public const float MinWidth = 148f;
        public const float SmallWidth = 48f;

        /// <summary>
        /// Like every colour variant below, it takes the fully sized button from Create and only
        /// overrides the background and label colours. Size and width are already fixed when the
        /// colours change.
        /// </summary>
        public static UIButton CreateWhite(
            Transform parent,
            string text,
            Sprite icon = null,
            ButtonSize size = ButtonSize.Plain,
            ButtonStyle style = ButtonStyle.Plain
        )
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.White;
            button.Label.Color = Colors.Black;
            return button;
        }

        /// <summary>
        /// Text is required here. CreateBlue, CreateOrange and CreateBlack25 default it to null, so
        /// those can be called with only an icon.
        /// </summary>
        public static UIButton CreateWhite25(
            Transform parent,
            string text,
            Sprite icon = null,
            ButtonSize size = ButtonSize.Plain,
            ButtonStyle style = ButtonStyle.Plain
        )
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.White25;
            button.Label.Color = Colors.White;
            return button;
        }

        public static UIButton CreateBlue(
            Transform parent,
            string text = null,
            Sprite icon = null,
            ButtonSize size = ButtonSize.Plain,
            ButtonStyle style = ButtonStyle.Plain
        )
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.Blue;
            button.Label.Color = Colors.White;
            return button;
        }

        public static UIButton CreateDarkGray(
            Transform parent,
            string text,
            Sprite icon = null,
            ButtonSize size = ButtonSize.Plain,
            ButtonStyle style = ButtonStyle.Plain
        )
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.DarkGray;
            button.Label.Color = Colors.White;
            return button;
        }

        public static UIButton CreateGreen(
            Transform parent,
            string text,
            Sprite icon = null,
            ButtonSize size = ButtonSize.Plain,
            ButtonStyle style = ButtonStyle.Plain
        )
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.Green;
            button.Label.Color = Colors.White;
            return button;
        }

        public static UIButton CreateYellow(
            Transform parent,
            string text,
            Sprite icon = null,
            ButtonSize size = ButtonSize.Plain,
            ButtonStyle style = ButtonStyle.Plain
        )
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.Yellow;
            button.Label.Color = Colors.Black;
            return button;
        }

        /// <summary>
        /// The clear background leaves only the White60 label visible, while the button keeps the
        /// full size computed by Create.
        /// </summary>
        public static UIButton CreateTransparent(
            Transform parent,
            string text,
            Sprite icon = null,
            ButtonSize size = ButtonSize.Plain,
            ButtonStyle style = ButtonStyle.Plain
        )
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.Clear;
            button.Label.Color = Colors.White60;
            return button;
        }

        public static UIButton CreateOrange(
            Transform parent,
            string text = null,
            Sprite icon = null,
            ButtonSize size = ButtonSize.Plain,
            ButtonStyle style = ButtonStyle.Plain
        )
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.Orange;
            button.Label.Color = Colors.White;
            return button;
        }

        /// <summary>
        /// Unlike the other variants, its colour runs through the Unity Button's ColorBlock. Under
        /// Unity's colour-tint transition the target graphic's colour is multiplied by the current
        /// state tint. If the background is that graphic, the white background makes the visible
        /// colour equal the tint: black normally, blue when highlighted or selected, gray when
        /// disabled.
        /// </summary>
        public static UIButton CreateBlack(
            Transform parent,
            string text,
            Sprite icon = null,
            ButtonSize size = ButtonSize.Plain,
            ButtonStyle style = ButtonStyle.Plain
            )
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.White;
            // With navigation mode None, arrow-key or gamepad movement never moves selection onto
            // or off this button.
            button.ButtonComponent.navigation = new Navigation() {mode = Navigation.Mode.None};
            // colorMultiplier 1 leaves the tints unscaled, and fadeDuration 0.1 blends state
            // changes over a tenth of a second.
            button.ButtonComponent.colors = new ColorBlock() {
                normalColor = Colors.Black,
                highlightedColor = Colors.Blue,
                pressedColor = Colors.Black,
                selectedColor = Colors.Blue,
                disabledColor = Colors.Gray,
                colorMultiplier = 1,
                fadeDuration = 0.1f
            };
            button.Label.Color = Colors.White;
            return button;
        }

        public static UIButton CreateBlack25(
            Transform parent,
            string text = null,
            Sprite icon = null,
            ButtonSize size = ButtonSize.Plain,
            ButtonStyle style = ButtonStyle.Plain)
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.Black25;
            button.Label.Color = Colors.White;
            return button;
        }

        /// <summary>
        /// Follows Create's steps with colours and border taken from the arguments instead of a
        /// fixed palette. Content is set first, then the height, then the width from the style.
        /// SetStyle's font size and corner radius are applied only after that.
        /// </summary>
        public static UIButtonWithBorder CreateWithBorder(
            Transform parent,
            string text,
            Color backgroundColor,
            Color labelColor,
            Color borderColor, 
            int borderSize = 2,
            Sprite icon = null,
            ButtonSize size = ButtonSize.Plain,
            ButtonStyle style = ButtonStyle.Plain
        )
        {
            var button = UIRect.Create<UIButtonWithBorder>(parent, null);
            button.MinWidth = MinWidth;

            // A null text or icon leaves that part of the button untouched. CreateSocials relies
            // on this to get a button with neither.
            if (text != null) {
                button.Text = text;
                button.Label.TrimSize();
            }

            if (icon != null) {
                button.Icon = icon;
                button.Image.SetNativeSize();
            }

            button.Height = GetHeight(size);

            // Plain asks the button for its preferred width. Round copies the height into the
            // width, so the button is square. Any other style keeps the width it had.
            if (style == ButtonStyle.Plain) {
                button.SetPreferredWidth();
            } else if (style == ButtonStyle.Round) {
                button.Width = button.Height;
            }

            SetStyle(button, size);

            button.BackgroundColor = backgroundColor;
            button.Label.Color = labelColor;
            button.BorderColor = borderColor;
            button.BorderSize = borderSize;
            button.AddComponent<MouseOverPointer>();
            return button;

        }

        /// <summary>
        /// Sizes a transparent, round-cornered button around an icon. The sprite is shown at half
        /// its native size, and the button side is 1.82 times the icon's larger dimension. For a
        /// 48x32 sprite the image is 24x16, the side is 24*1.82 = 43.68, and the corner radius of
        /// 21.84 is exactly half that side.
        /// </summary>
        public static UIIconButton CreateIconButton(
            Transform parent,
            Sprite icon
        )
        {

            var button = UIRect.Create<UIIconButton>(parent, null);
            button.Icon = icon;
            button.Image.Size = button.Image.NativeSize / 2f;
            float minSize = Mathf.Max(button.Image.Width, button.Image.Height) * 1.82f;
            button.Size = new Vector2(minSize, minSize);
            button.BackgroundColor = Colors.Clear;
            button.SetCornerRadius(minSize / 2f);
            button.AddComponent<MouseOverPointer>();
            return button;
        }

        /// <summary>
        /// Makes a bordered button whose only content is a logo tile. logoColor is passed as the
        /// label colour, but no text is ever set. The logo sprite is shrunk to logoSize by insets
        /// equal to half the leftover space. For logoSize 16x12 that gives (24-16)/2 = 4
        /// horizontally and (24-12)/2 = 6 vertically.
        /// </summary>
        public static UIButtonWithBorder CreateSocials(
            Transform parent,
            Color backgroundColor,
            Color borderColor, 
            Color logoBackgroundColor,
            Color logoColor,
            int borderSize, 
            Sprite logo,
            Vector2 logoSize
            )
        {
            var button = CreateWithBorder(
                parent,
                null,
                backgroundColor,
                logoColor,
                borderColor,
                borderSize,
                null,
                ButtonSize.Plain,
                ButtonStyle.Round
            );
            // Replaces the 44x44 square that CreateWithBorder derived from PlainHeight with 48x48.
            // A corner radius of 24 is half that side.
            button.Size = new Vector2(SmallWidth, SmallWidth);
            button.SetCornerRadius(SmallHeight);
            var logoImage = UIRect.Create<UIImageView>(button.transform, null);
            // The logo tile is 24x24 with corner radius 12, again half its side.
            logoImage.Size = new Vector2(SmallHeight, SmallHeight);
            logoImage.SetCornerRadius(12);
            logoImage.BackgroundColor = logoBackgroundColor;
            logoImage.Image.Sprite = logo;
            logoImage.Image.Color = logoColor;
            logoImage.Center = button.Center;
            logoImage.Image.Size = logoSize;
            var horizontalInset = (logoImage.Width - logoSize.x) / 2f;
            var verticalInset = (logoImage.Height - logoSize.y) / 2f;
            logoImage.Insets =  new Insets(horizontalInset, verticalInset, horizontalInset, verticalInset);
            return button;
        }

        /// <summary>
        /// Height and SetStyle (font size, corner radius) are applied before the label is trimmed,
        /// so TrimSize sees the final font size. The width is chosen last, after the text and icon,
        /// so SetPreferredWidth can take both into account.
        /// </summary>
        public static UIButton Create(
            Transform parent,
            string text = null,
            Sprite icon = null,
            ButtonSize size = ButtonSize.Plain,
            ButtonStyle style = ButtonStyle.Plain
        )
        {
            var button = UIRect.Create<UIButton>(parent, null);
            button.MinWidth = MinWidth;
            button.Height = GetHeight(size);
            SetStyle(button, size);

            if (text != null) {
                button.Text = text;
                button.Label.TrimSize();
            }

            if (icon != null) {
                button.Icon = icon;
                button.Image.SetNativeSize();
            }

            // Plain fits the width with SetPreferredWidth. Round sets the width equal to the
            // height: 44x44 for Plain size, 24x24 for Small, 90x90 for Large. Any other
            // ButtonStyle value leaves the width as it is.
            if (style == ButtonStyle.Plain) {
                button.SetPreferredWidth();
            } else if (style == ButtonStyle.Round) {
                button.Width = button.Height;
            }
            // Every button from Create gets a MouseOverPointer. Controls styled through SetStyle
            // alone do not get one.
            button.AddComponent<MouseOverPointer>();
            return button;
        }

        /// <summary>
        /// DropdownFactory and FlashMessageFactory call this to restyle controls they built. It
        /// sets the label's font size for the given size in the proportional typeface and passes
        /// float.MaxValue as the corner radius. Height, width and colours are left alone, so
        /// callers set the height themselves.
        /// </summary>
        public static void SetStyle(UIButton button, ButtonSize size = ButtonSize.Plain)
        {
            var fontSize = GetFontSize(size);
            LabelFactory.SetStyle(button.Label, fontSize, FontTypeFace.Proportional);
            button.SetCornerRadius(float.MaxValue);
        }

        /// <summary>
        /// Sizes not listed fall back to PlainHeight (44). DropdownFactory also takes its dropdown
        /// height from here.
        /// </summary>
        public static float GetHeight(ButtonSize buttonSize)
        {
            switch (buttonSize) {
                case ButtonSize.Plain:
                    return PlainHeight;
                case ButtonSize.Large:
                    return LargeHeight;
                case ButtonSize.Small:
                    return SmallHeight;
                default:
                    return PlainHeight;
            }
        }

        /// <summary>
        /// Pairs with GetHeight: Small uses 12 on a 24-high button, Plain 16 on 44, and Large 36 on
        /// 90. Sizes not listed get 16.
        /// </summary>
        public static int GetFontSize(ButtonSize buttonSize)
        {
            switch (buttonSize) {
                case ButtonSize.Small:
                    return 12;
                case ButtonSize.Plain:
                    return 16;
                case ButtonSize.Large:
                    return 36;
                default:
                    return 16;
            }
        }

        /// <summary>
        /// Buttons for workout screens. Inside this class, ButtonStyle, SmallHeight, PlainHeight,
        /// MinWidth, Create, SetStyle, GetHeight and GetFontSize resolve to the members declared
        /// here. These hide the outer ones, so the methods below never reach the outer versions
        /// unless the name is qualified.
        /// </summary>
        public static class Workouts

        {

            /// <summary>
            /// Square takes the place of the outer Round. It gives a button whose width equals its
            /// height and whose corner radius is zero.
            /// </summary>
            public enum ButtonStyle {
                Plain,
                Square
            }

            /// <summary>
            /// The heights 24 and 56 differ from the outer 24 and 44, and MinWidth is 44 instead of
            /// 148.
            /// </summary>
            public const float SmallHeight = 24f;
            public const float PlainHeight = 56f;
            public const float MinWidth = 44f;

            /// <summary>
            /// The workout variants pass iconPosition through to Create and then recolour.
            /// CreateMalachite and CreateBlack also tint the icon image to match the label. The red
            /// and jonquil variants leave the icon colour as Create left it.
            /// </summary>
            public static UIButton CreateImperialRed(
                Transform parent,
                string text,
                Sprite icon = null,
                ButtonSize size = ButtonSize.Plain,
                ButtonStyle style = ButtonStyle.Plain,
                IconPosition iconPosition = IconPosition.Left
            )
            {
                var button = Create(parent, text, icon, size, style, iconPosition);
                button.BackgroundColor = Colors.Workouts.ImperialRed;
                button.Label.Color = Colors.Workouts.White;
                return button;
            }

            public static UIButton CreateJonquil(
                Transform parent,
                string text,
                Sprite icon = null,
                ButtonSize size = ButtonSize.Plain,
                ButtonStyle style = ButtonStyle.Plain,
                IconPosition iconPosition = IconPosition.Left
            )
            {
                var button = Create(parent, text, icon, size, style, iconPosition);
                button.BackgroundColor = Colors.Workouts.Jonquil;
                button.Label.Color = Colors.Workouts.Black;
                return button;
            }

            public static UIButton CreateMalachite(
                Transform parent,
                string text,
                Sprite icon = null,
                ButtonSize size = ButtonSize.Plain,
                ButtonStyle style = ButtonStyle.Plain,
                IconPosition iconPosition = IconPosition.Left
            )
            {
                var button = Create(parent, text, icon, size, style, iconPosition);
                button.BackgroundColor = Colors.Workouts.Malachite;
                button.Label.Color = Colors.Workouts.Black;
                button.Image.Color = Colors.Workouts.Black;
                return button;
            }

            public static UIButton CreateBlack(Transform parent,
                string text,
                Sprite icon = null,
                ButtonSize size = ButtonSize.Plain,
                ButtonStyle style = ButtonStyle.Plain,
                IconPosition iconPosition = IconPosition.Left
            )
            {
                // Black fill with a 1-wide Light border and Light text and icon, the same outline
                // SetDialogButtonStyle gives Cancel buttons.
                var button = Create(parent, text, icon, size, style, iconPosition);
                button.BackgroundColor = Colors.Workouts.Black;
                button.Label.Color = Colors.Workouts.Light;
                button.Image.Color = Colors.Workouts.Light;
                button.BorderWidth = 1f;
                button.BorderColor = Colors.Workouts.Light;
                return button;
            }

            /// <summary>
            /// Same flow as the outer Create, with extra layout. Insets, Space and MinWidth come
            /// from the size before content is set. SetStyle runs before TrimSize, so the label is
            /// measured with the final font. The height is applied after the content, and the width
            /// is chosen last. Small gives insets 8, space 6, height 24, Roboto900 at 14 and radius
            /// 4. Plain gives insets 24, space 12, height 56, Roboto700 at 24 and radius 8.
            /// </summary>
            public static UIButton Create(
                Transform parent,
                string text,
                Sprite icon,
                ButtonSize size,
                ButtonStyle style,
                IconPosition iconPosition
            )
            {
                var button = UIRect.Create<UIButton>(parent, null);
                // The icon position is set before the text and icon are assigned, so the content
                // is placed with it from the start.
                button.IconPosition = iconPosition;
                var insets = GetInsets(size);
                button.LeftInset = insets;
                button.RightInset = insets;
                button.Space = GetSpace(size);
                button.MinWidth = MinWidth;
                SetStyle(button, style, size);

                if (text != null) {
                    button.Text = text;
                    button.Label.TrimSize();
                }

                if (icon != null) {
                    button.Icon = icon;
                    button.Image.SetNativeSize();
                }

                button.Height = GetHeight(size);

                // Square makes the width equal to the height (56x56 for Plain). GetCornerRadius
                // gives it a zero radius.
                if (style == ButtonStyle.Plain) {
                    button.SetPreferredWidth();
                } else if (style == ButtonStyle.Square) {
                    button.Width = button.Height;
                }
                button.AddComponent<MouseOverPointer>();
                return button;
            }

            /// <summary>
            /// Combines the per-size font size and font with a corner radius that depends on both
            /// style and size. Unlike the outer SetStyle, the font is chosen directly rather than
            /// through a typeface.
            /// </summary>
            public static void SetStyle(
                UIButton button,
                ButtonStyle style = ButtonStyle.Plain,
                ButtonSize size = ButtonSize.Plain
            )
            {
                var fontSize = GetFontSize(size);
                var font = GetFont(size);
                LabelFactory.SetStyle(button.Label, fontSize, font);
                var cornerRadius = GetCornerRadius(style, size);
                button.SetCornerRadius(cornerRadius);
            }

            /// <summary>
            /// Restyles an existing button as a dialog action with fixed metrics that ignore
            /// ButtonSize: radius 4, Roboto700 at 16, height 40, minimum width 80 and 16 insets on
            /// each side. Default gets Malachite with black text. Destructive gets ImperialRed with
            /// white text. Cancel gets the Surface colour with Light text and a 1-wide Light
            /// border.
            /// </summary>
            public static void SetDialogButtonStyle(UIButton button, DialogActionStyle actionStyle)
            {
                button.SetCornerRadius(4);

                button.Label.Font = Fonts.Workouts.Roboto700;
                button.Label.FontSize = 16;

                button.BackgroundColor = GetButtonBackgroundColor(actionStyle);
                button.MinWidth = 80f;
                button.LeftInset = 16f;
                button.RightInset = 16f;
                button.Height = 40f;
                
                var foregroundColor = GetButtonForegroundColor(actionStyle);
                button.Label.Color = foregroundColor;
                button.Image.Color = foregroundColor;

                // Called after the font, insets and minimum width change, so the preferred width
                // reflects the new metrics.
                button.SetPreferredWidth();
                if (actionStyle == DialogActionStyle.Cancel) {
                    button.BorderWidth = 1f;
                    button.BorderColor = Colors.Workouts.Light;
                }
                button.AddComponent<MouseOverPointer>();
            }

            /// <summary>
            /// Pairs with GetButtonBackgroundColor, so each action style gets one foreground and
            /// one background colour. The foreground is used for both label and icon.
            /// </summary>
            static Color GetButtonForegroundColor(DialogActionStyle actionStyle)
            {
                switch (actionStyle) {
                    case DialogActionStyle.Default:
                        return Colors.Workouts.Black;
                    case DialogActionStyle.Cancel:
                        return Colors.Workouts.Light;
                    case DialogActionStyle.Destructive:
                        return Colors.Workouts.White;
                    default:
                        throw new System.NotImplementedException();
                }
            }

            static Color GetButtonBackgroundColor(DialogActionStyle actionStyle)
            {
                switch (actionStyle) {
                    case DialogActionStyle.Default:
                    return Colors.Workouts.Malachite;
                    case DialogActionStyle.Cancel:
                        return Colors.Workouts.Surface;
                    case DialogActionStyle.Destructive:
                        return Colors.Workouts.ImperialRed;
                    default:
                        throw new System.NotImplementedException();
                }
            }

            /// <summary>
            /// Plain and any unlisted size fall through to the same PlainHeight branch as default.
            /// The font, size, radius, inset and space lookups below share this shape.
            /// </summary>
            public static float GetHeight(ButtonSize buttonSize)
            {
                switch (buttonSize) {
                    case ButtonSize.Small:
                        return SmallHeight;
                    case ButtonSize.Large:
                        throw new System.NotImplementedException();
                    case ButtonSize.Plain:
                    default:
                        return PlainHeight;
                }
            }

            public static Font GetFont(ButtonSize buttonSize)
            {
                switch (buttonSize) {
                    case ButtonSize.Small:
                        return Fonts.Workouts.Roboto900;
                    case ButtonSize.Large:
                        throw new System.NotImplementedException();
                    case ButtonSize.Plain:
                    default:
                        return Fonts.Workouts.Roboto700;
                }
            }

            public static int GetFontSize(ButtonSize buttonSize)
            {
                switch (buttonSize) {
                    case ButtonSize.Small:
                        return 14;
                    case ButtonSize.Large:
                        throw new System.NotImplementedException();
                    case ButtonSize.Plain:
                    default:
                        return 24;
                }
            }

            /// <summary>
            /// Style is checked before size, so Square returns 0 for every size without reaching
            /// the size switch.
            /// </summary>
            public static float GetCornerRadius(ButtonStyle style, ButtonSize buttonSize)
            {
                if (style == ButtonStyle.Square) {
                    return 0f;
                }
                switch (buttonSize) {
                    case ButtonSize.Small:
                        return 4f;
                    case ButtonSize.Large:
                        throw new System.NotImplementedException();
                    case ButtonSize.Plain:
                    default:
                        return 8f;
                }
            }

            /// <summary>
            /// One value serves as both the left and the right inset in Create: 8 for Small, and 24
            /// for Plain and unlisted sizes.
            /// </summary>
            public static float GetInsets(ButtonSize buttonSize)
            {
                switch (buttonSize) {
                    case ButtonSize.Small:
                        return 8f;
                    case ButtonSize.Large:
                        throw new System.NotImplementedException();
                    case ButtonSize.Plain:
                    default:
                        return 24f;
                }
            }

            /// <summary>
            /// Assigned to the button's Space in Create: 6 for Small, and 12 for Plain and unlisted
            /// sizes.
            /// </summary>
            public static float GetSpace(ButtonSize buttonSize)
            {
                switch (buttonSize) {
                    case ButtonSize.Small:
                        return 6f;
                    case ButtonSize.Large:
                        throw new System.NotImplementedException();
                    case ButtonSize.Plain:
                    default:
                        return 12f;
                }

            }

        }

    }


}
