/*
 * Checks that the first screen's dump shows the login form with empty email and password fields
 * and both buttons.
 */
using Xunit;

namespace Sydenor.Tests
{
    [Collection("app")]
    public class StartTests
    {
        readonly AppFixture app;

        public StartTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void TheSceneStartsOnTheLoginScreen()
        {
            // This class does not log out, so the dump is whatever state the shared fixture is in
            // when the test runs.
            string screen = app.Screen();

            Assert.Contains("LoginScreenDesktop/loginBox/NameInput: InputField \"\" placeholder \"Email\"", screen);
            Assert.Contains("LoginScreenDesktop/loginBox/PasswordInput: InputField \"\" placeholder \"Password\"", screen);
            Assert.Contains("LoginButton: Button", screen);
            Assert.Contains("SignUpButton: Button", screen);
        }
    }
}
