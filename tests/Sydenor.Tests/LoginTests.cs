/*
 * Tests the login screen on the shared app. A new account gets through to the sport choice, a
 * wrong password stays on the login screen with the server's error, and a missing password shows
 * the form's own message. Each test starts logged out, and LogIn types both fields before clicking
 * the button.
 */
using Xunit;

namespace Sydenor.Tests
{
    [Collection("app")]
    public class LoginTests
    {
        readonly AppFixture app;

        public LoginTests(AppFixture app)
        {
            this.app = app;
            app.LogOut();
        }

        /// <summary>
        /// Returns the text that the click command writes; the first test expects none.
        /// </summary>
        string LogIn(string email, string password)
        {
            app.Execute("type Email " + email);
            app.Execute("type Password " + password);
            return app.Execute("click LOG IN");
        }

        [Fact]
        public void LogInWithEmailAndPasswordGoesOnToTheSportChoice()
        {
            var user = app.Server.Store.AddUser("first.login@sydenor.test", "First123!", "firstlogin"); // no sport chosen yet in this app
            // An empty reply from the click means the player reported nothing wrong with it.
            Assert.Equal("", LogIn(user.Email, "First123!"));

            string screen = app.WaitFor("SportProfileSelectionScreen");
            Assert.Contains("SportProfileSelectionScreen", screen);
            Assert.DoesNotContain("LoginScreenDesktop", screen);
        }

        [Fact]
        public void AWrongPasswordIsRefusedWithAnErrorMessage()
        {
            LogIn("rider@sydenor.test", "not-the-password");

            // The error arrives as a flash message, so the wait is for its label rather than a
            // fixed time.
            string screen = app.WaitFor("FlashMessages/UIFlashMessage/MessageLabel");
            Assert.Contains("FlashMessages/UIFlashMessage/MessageLabel: Text \"Wrong email or password.\"", screen);
            Assert.Contains("LoginScreenDesktop", screen);
            Assert.DoesNotContain("SportProfileSelectionScreen", screen);
        }

        [Fact]
        public void AnEmptyPasswordShowsTheValidatorsMessage()
        {
            // Only the email is typed, so the password field stays empty for the validator.
            app.Execute("type Email rider@sydenor.test");
            app.Execute("click LOG IN");

            Assert.Contains("Please fill in your password.", app.WaitFor("Please fill in your password."));
            // A fresh screen dump, taken after the message, still has no sport choice.
            Assert.DoesNotContain("SportProfileSelectionScreen", app.Screen());
        }
    }
}
