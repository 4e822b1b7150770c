/*
 * Lays out the sign-up form for portrait phones. The fields, terms label and sign-up button stack
 * down from the logo. The login button is placed by Layout apart from that stack, and the
 * already-a-user label sits 16 above it.
 */
using UnityEngine;

namespace Sydenor.UI.Login.SignUp
{
    public class SignupScreenMobile : SignupScreenBase
    {
        public override ScreenOrientation Orientation => ScreenOrientation.Portrait;

        #region UI methods
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            sydenorLogo.Layout(0.5f, 0, 0.5f, 0, 0, 32, 0, 0);

            // Width - 40 with centering leaves a margin of 20 on each side, for example 335 wide
            // on a 375-wide screen.
            emailInput.Width = Width - 40;
            emailInput.CenterX = CenterX;
            emailInput.Top = sydenorLogo.Bottom + 64;

            passwordInput.Width = Width - 40;
            passwordInput.CenterX = CenterX;
            passwordInput.Top = emailInput.Bottom + (emailInput.ErrorLabel.Active ? 24 : 16);

            confirmPasswordInput.Width = Width - 40;
            confirmPasswordInput.CenterX = CenterX;
            // This leaves 48 rather than 16 under a password error, more room than the desktop
            // layout's 24.
            confirmPasswordInput.Top = passwordInput.Bottom + (passwordInput.ErrorLabel.Active ? 48 : 16);

            tosLabel.Width = Width - 40;
            tosLabel.CenterX = CenterX;
            tosLabel.Top = confirmPasswordInput.Bottom + 32;

            SignUpButton.Width = Width - 40;
            SignUpButton.CenterX = CenterX;
            SignUpButton.Top = tosLabel.Bottom + 16;

            LoginButton.Width = Width - 40;
            LoginButton.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 16);

            alreadySydenorUserLabel.Width = Width;
            // The label is positioned from the login button's top, so this pair stays together
            // independently of the stack above.
            alreadySydenorUserLabel.Bottom = LoginButton.Top - 16;
        }
        #endregion
    }
}
