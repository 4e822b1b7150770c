/*
 * Lays out the sign-up form in a centered column whose inputs and buttons are a fixed 335 units
 * wide, stacking each element below the previous one. The email field is placed through Layout
 * using GetTopInset, which is half the height left over after the content.
 */
namespace Sydenor.UI.Login.SignUp
{
    public class SignupScreenDesktopNoNavigation : SignupScreenBase
    {
        private const int InputWidth = 335;

        #region UI methods
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            sydenorLogo.Layout(0.5f, 0, 0.5f, 0, 0, 80, 0, 0);

            emailInput.Width = InputWidth;
            emailInput.CenterX = CenterX;
            emailInput.Layout(0.5f, 0, 0.5f, 0, 0, GetTopInset(), 0, 0);

            passwordInput.Width = InputWidth;
            passwordInput.CenterX = CenterX;
            // The gap grows from 16 to 24 while the email error label is showing, leaving room for
            // the message below the field.
            passwordInput.Top = emailInput.Bottom + (emailInput.ErrorLabel.Active ? 24 : 16);

            confirmPasswordInput.Width = InputWidth;
            confirmPasswordInput.CenterX = CenterX;
            confirmPasswordInput.Top = passwordInput.Bottom + (passwordInput.ErrorLabel.Active ? 24 : 16);

            tosLabel.Width = Width;
            tosLabel.CenterX = CenterX;
            tosLabel.Top = confirmPasswordInput.Bottom + 32;

            SignUpButton.Width = InputWidth;
            SignUpButton.CenterX = CenterX;
            SignUpButton.Top = tosLabel.Bottom + 16;

            alreadySydenorUserLabel.Width = Width;
            alreadySydenorUserLabel.CenterX = CenterX;
            alreadySydenorUserLabel.Top = SignUpButton.Bottom + 64;

            LoginButton.Width = InputWidth;
            LoginButton.CenterX = CenterX;
            LoginButton.Top = alreadySydenorUserLabel.Bottom + 16;
        }

        private float GetTopInset()
        {
            float contentHeight = emailInput.Height + 80 + passwordInput.Height + confirmPasswordInput.Height +
                alreadySydenorUserLabel.Height + LoginButton.Height + tosLabel.Height + SignUpButton.Height;
            // With the heights set in Initialize the sum is 48+80+48+48+20+48+40+48 = 380, so a
            // screen 720 high gives (720-380)/2 = 170. A screen under 380 high gives a negative
            // inset.
            return (Height - contentHeight) / 2;
        }
        #endregion
    }
}
