/*
 * Mobile login form that keeps the desktop controls but restacks them with tighter 16-pixel gaps,
 * and centres the remember label and the forgotten-password button on the switch row.
 */
using UnityEngine;

namespace Sydenor.UI.Login
{
    public class LoginBoxViewMobile : LoginBoxViewDesktop
    {
        protected override void VerticalPosition()
        {
            // The base call still sets the forgotten-password button's right edge, which this
            // override does not repeat.
            base.VerticalPosition();
            NameInput.Top = 0;
            PasswordInput.Top = NameInput.Bottom + 16 + (string.IsNullOrEmpty(NameInput.ErrorLabel.Text) ? 0 : 10);
            RememberCheckbox.Top = PasswordInput.Bottom + 16 + (string.IsNullOrEmpty(PasswordInput.ErrorLabel.Text) ? 0 : 10);
            RememberLabel.CenterY = RememberCheckbox.CenterY;
            forgottenPassword.CenterY = RememberCheckbox.CenterY;
            LoginButton.Top = RememberCheckbox.Bottom + 16;
            AreYouNewLabel.Top = LoginButton.Bottom + 48;
            SignUpButton.Top = AreYouNewLabel.Bottom + 16;

            Height = forgottenPassword.Bottom;
        }

        protected override void UpdateInnerWidth()
        {
            base.UpdateInnerWidth();
            forgottenPassword.Width = forgottenPassword.Label.GetTrimmedSize().x;
        }
    }
}
