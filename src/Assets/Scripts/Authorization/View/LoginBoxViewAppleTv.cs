/*
 * Builds the Apple TV login box from credential inputs, a remember-me checkbox, a login button and
 * a sign-up section, then stacks them top to bottom and sets the box height from the last element.
 */
using Newtonsoft.Json;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login {
    public class LoginBoxViewAppleTv : LoginBoxViewBase {
        protected override void InitElements() {
            InitCredentialInputs();
            InitRememberCheckbox();
            InitLoginButton();
            InitSignUp();
        }

        protected override void VerticalPosition() {
            NameInput.Top = 0;
            // Each gap widens when the field above shows a validation error, so the error text
            // does not overlap the next control.
            PasswordInput.Top = NameInput.Bottom + 16 + (string.IsNullOrEmpty(NameInput.ErrorLabel.Text) ? 0 : 10);
            RememberCheckbox.Top = PasswordInput.Bottom + 32 + (string.IsNullOrEmpty(PasswordInput.ErrorLabel.Text) ? 0 : 12);
            RememberLabel.Top = RememberCheckbox.Top;
            LoginButton.Top = RememberCheckbox.Bottom + 32;
            AreYouNewLabel.Top = LoginButton.Bottom + 80;
            SignUpButton.Top = AreYouNewLabel.Bottom + 16;
            Height = SignUpButton.Bottom;
        }
    }
}
