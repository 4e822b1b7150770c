/*
 * Desktop login form that creates all the base controls plus a forgotten-password text button,
 * adds Enter-key navigation between the fields, and stacks everything top to bottom with extra
 * room below any field whose error label has text.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;

namespace Sydenor.UI.Login
{
    public class LoginBoxViewDesktop : LoginBoxViewBase
    {
        public UIButton forgottenPassword;

        /// <summary>
        /// Creates every control the base layout dereferences, plus the forgotten-password button
        /// that this class's layout positions.
        /// </summary>
        protected override void InitElements()
        {
            InitCredentialInputs();
            InitRememberCheckbox();
            InitLoginButton();
            InitForgottenPasswordButton();
            InitSignUp();
        }

        protected override void InitCredentialInputs()
        {
            base.InitCredentialInputs();
            NameInput.OnEnterPressed.AddListener(focused =>
            {
                // Enter in the name field moves the selection to the password field; nothing
                // happens when no EventSystem is current.
                if (focused)
                    UnityEngine.EventSystems.EventSystem.current?.SetSelectedGameObject(PasswordInput.gameObject);
            });

            PasswordInput.OnEnterPressed.AddListener(focused =>
            {
                // Enter in the password field submits through the same delegate as the login
                // button, without going through the button itself.
                if (focused)
                    LoginButtonClicked?.Invoke(NameInput.Text, PasswordInput.Text, RememberCheckbox.IsOn);
            });
        }

        protected void InitForgottenPasswordButton()
        {
            forgottenPassword = ButtonFactory.Create(transform, I18n.Other.Get("loginForgottenPasswordButton"));
            forgottenPassword.BackgroundColor = Colors.Clear;
            forgottenPassword.Label.Color = Colors.White;
            forgottenPassword.Label.FontSize = 14;
            forgottenPassword.Height = 24;
            // Half of the 24-pixel height on all four corners gives a pill shape: 24 * 0.5 = 12.
            forgottenPassword.CornerRadius = UnityEngine.Vector4.one * forgottenPassword.Height * 0.5f;
            forgottenPassword.Space = 9;
            forgottenPassword.OnClick.AddListener(() => ForgottenPasswordButtonClicked?.Invoke());
        }

        protected override void VerticalPosition()
        {
            NameInput.Top = 0;
            // With no errors, the name field spans 0 to 48, the password field 64 to 112 and the
            // switch starts at 144; a name error pushes the password field down 10 more pixels.
            PasswordInput.Top = NameInput.Bottom + 16 + (string.IsNullOrEmpty(NameInput.ErrorLabel.Text) ? 0 : 10);
            RememberCheckbox.Top = PasswordInput.Bottom + 32 + (string.IsNullOrEmpty(PasswordInput.ErrorLabel.Text) ? 0 : 12);
            RememberLabel.Top = RememberCheckbox.Top;
            LoginButton.Top = RememberCheckbox.Bottom + 32;

            // Sits on the remember row, with its right edge aligned to the fields.
            forgottenPassword.CenterY = RememberLabel.CenterY;
            forgottenPassword.Right = NameInput.Right;

            AreYouNewLabel.Top = LoginButton.Bottom + 80;
            SignUpButton.Top = AreYouNewLabel.Bottom + 16;

            // The box height ends at the sign-up button.
            Height = SignUpButton.Bottom;
        }

        protected override void UpdateInnerWidth()
        {
            base.UpdateInnerWidth();
            // Shrinks the button to its trimmed label text so the right alignment hugs the text.
            forgottenPassword.Width = forgottenPassword.Label.GetTrimmedSize().x;
        }
    }
}
