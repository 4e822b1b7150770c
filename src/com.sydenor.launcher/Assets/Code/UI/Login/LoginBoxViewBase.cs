/*
 * Builds and lays out a login form: name and password fields, a remember switch with its label, a
 * login button, and a sign-up prompt with its button. It reports clicks through public delegates.
 * Initialize calls the subclass's InitElements, which decides which Init helpers run.
 * LayoutChildren then sets widths and horizontal positions before the subclass's VerticalPosition
 * stacks the controls, so heights are already known when bottoms are read. Validation results
 * arrive through OnValidation, which shows field errors and restacks the form, and Update clears a
 * field's error as soon as that field takes focus.
 */
using System;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Login
{
    public abstract class LoginBoxViewBase : UIView
    {
        /// <summary>
        /// Shared height in pixels for the text fields, the login button and the sign-up button.
        /// </summary>
        protected const int InputHeight = 48;

        public UIErrorHighlightedInputField NameInput;
        public UIErrorHighlightedInputField PasswordInput;
        public UISwitch RememberCheckbox;
        public UILabel RememberLabel;
        public UIButton LoginButton;
        public UILabel AreYouNewLabel;
        public UIButtonWithBorder SignUpButton;

        /// <summary>
        /// Receives the name text, the password text and the switch state, in that order, read at
        /// the moment of the click.
        /// </summary>
        public Action<string, string, bool> LoginButtonClicked;
        public Action ForgottenPasswordButtonClicked;
        public Action SignUpButtonClicked;
        public string Username => NameInput.Text;
        public string Password => PasswordInput.Text;

        #region Initialization

        protected override void Initialize()
        {
            base.Initialize();

            InitElements();
        }

        /// <summary>
        /// Must create every control that UpdateInnerWidth and VerticalPosition touch, since both
        /// dereference the fields without null checks and run on each layout pass.
        /// </summary>
        protected abstract void InitElements();

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Widths and heights go first because VerticalPosition reads Bottom values that depend
            // on the heights set here.
            UpdateInnerWidth();
            VerticalPosition();
        }

        protected virtual void InitCredentialInputs()
        {
            NameInput = InputFieldFactory.CreateErrorHighlighted(transform);
            NameInput.name = "NameInput";
            NameInput.PlaceholderText = I18n.Other.Get("signupEmailPlaceholder");

            PasswordInput = InputFieldFactory.CreateErrorHighlighted(transform);
            PasswordInput.name = "PasswordInput";
            PasswordInput.PlaceholderText = I18n.Other.Get("loginPasswordField");
            // Uses the Unity InputField password type so typed characters are masked.
            PasswordInput.InputFieldComponent.inputType = InputField.InputType.Password;
        }

        protected void InitRememberCheckbox()
        {
            RememberCheckbox = ToggleFactory.CreateSwitch(transform, "RememberCheckbox");
            // This position is provisional: UpdateInnerWidth resets Left to 0 and VerticalPosition
            // sets Top.
            RememberCheckbox.Position = new Vector2(100, 100);
            RememberCheckbox.Size = new Vector2(42, 24);
            // 12 is half the 24-pixel height, so the track ends are fully rounded.
            RememberCheckbox.SetCornerRadius(12);
            RememberCheckbox.Handle.Size = new Vector2(20, 20);
            // The switch starts on, so remembering the login is the default.
            RememberCheckbox.IsOn = true;

            RememberLabel = LabelFactory.Create(transform, I18n.Other.Get("loginRememberMeCheckbox"), 16, FontTypeFace.Proportional);
            RememberLabel.name = "RememberLabel";
            RememberLabel.FontSize = 14;
            // Matching the switch height lets middle-left alignment centre the text on the switch
            // row.
            RememberLabel.Height = RememberCheckbox.Height;
            RememberLabel.Alignment = TextAnchor.MiddleLeft;
        }

        protected void InitLoginButton()
        {
            LoginButton = ButtonFactory.CreateGreen(transform, I18n.Other.Get("loginLoginButton").ToUpper());
            LoginButton.name = "LoginButton";
            LoginButton.Label.FontSize = 18;
            LoginButton.OnClick.AddListener(() => LoginButtonClicked?.Invoke(NameInput.Text, PasswordInput.Text, RememberCheckbox.IsOn));
        }

        protected virtual void InitSignUp()
        {
            AreYouNewLabel = LabelFactory.Create(transform, 14, FontTypeFace.Proportional);
            AreYouNewLabel.name = "AreYouNewLabel";
            AreYouNewLabel.Text = I18n.Other.Get("loginNewToSydenor");
            AreYouNewLabel.Height = 20;

            SignUpButton = ButtonFactory.CreateWithBorder(transform, I18n.Other.Get("loginSignUpButton").ToUpper(), Colors.Black50, Colors.White, Colors.White);
            SignUpButton.name = "SignUpButton";
            SignUpButton.Height = InputHeight;
            SignUpButton.OnClick.AddListener(() => SignUpButtonClicked?.Invoke());
        }

        #endregion Initialization

        #region Layout

        protected virtual void UpdateInnerWidth()
        {
            NameInput.Width = Width;
            NameInput.Height = InputHeight;

            PasswordInput.Width = Width;
            PasswordInput.Height = InputHeight;

            // Leaves room for the switch and a gap; with the 335-pixel width the login screen sets
            // and the 42-pixel switch, 335 - 42 - 10 - 7 = 276 pixels remain for the text.
            RememberLabel.Width = Width - RememberCheckbox.Width - 10 - 7;

            LoginButton.Width = Width;
            LoginButton.Height = InputHeight;

            AreYouNewLabel.Width = Width;

            SignUpButton.Width = Width;

            NameInput.Left = 0;
            PasswordInput.Left = 0;
            RememberCheckbox.Left = 0;
            // The label starts 8 pixels to the right of the switch.
            RememberLabel.Left = RememberCheckbox.Right + 8;

            LoginButton.Left = 0;

            AreYouNewLabel.Left = 0;

            SignUpButton.Left = 0;
        }

        protected abstract void VerticalPosition();

        #endregion Layout

        public void OnValidation(InputValidator validator)
        {
            // A null message means the key has no error, which clears that field's highlight.
            var usernameError = validator.GetErrorMessage("username");
            NameInput.SetError(usernameError != null, usernameError);

            var passwordError = validator.GetErrorMessage("password");
            PasswordInput.SetError(passwordError != null, passwordError);

            // Restacks because a non-empty error label changes the spacing that VerticalPosition
            // adds below each field.
            VerticalPosition();
        }

        protected override void Update()
        {
            base.Update();

            // Checked every frame, so the highlight disappears as soon as the user returns to the
            // field.
            if (NameInput.IsFocused && NameInput.HasError)
                NameInput.SetError(false, null);
            if (PasswordInput.IsFocused && PasswordInput.HasError)
                PasswordInput.SetError(false, null);
        }
    }
}
