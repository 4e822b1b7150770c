/*
 * Adds directional navigation to the desktop sign-up layout. A UINavigation component is attached
 * after the base fields exist. In Start the fields and buttons are linked into one vertical chain,
 * with email as the default.
 */
using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.Login.SignUp
{
    public class SignupScreenDesktop : SignupScreenDesktopNoNavigation
    {
        protected UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();
            // This must come after base.Initialize, which creates the fields that UpdateNavigation
            // registers.
            navigation = this.AddComponent<UINavigation>();
        }

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        protected void UpdateNavigation()
        {
            // Clearing first lets this method be called again without registering the nodes twice.
            navigation.Clear();

            var emailNavigationNode = navigation.Add(emailInput.InputFieldComponent);
            var passwordNavigationNode = navigation.Add(passwordInput.InputFieldComponent);
            var confirmPasswordNavigationNode = navigation.Add(confirmPasswordInput.InputFieldComponent);
            var loginButtonNavigationNode = navigation.Add(LoginButton.ButtonComponent);
            var signupNavigationNode = navigation.Add(SignUpButton.ButtonComponent);

            emailNavigationNode.Down(passwordNavigationNode);
            passwordNavigationNode.Up(emailNavigationNode).Down(confirmPasswordNavigationNode);
            confirmPasswordNavigationNode.Up(passwordNavigationNode).Down(signupNavigationNode);

            // Sign-up sits between confirm-password and login, which matches the layout where the
            // login button is lowest.
            signupNavigationNode.Down(loginButtonNavigationNode).Up(confirmPasswordNavigationNode);

            loginButtonNavigationNode.Up(signupNavigationNode);

            navigation.Default = emailNavigationNode;

            navigation.UpdateTopology();
        }
    }
}
