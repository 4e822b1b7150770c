/*
 * Checks the app's shared UI behaviour on the login screen through the fixture: keyboard focus
 * moving between fields, a flash message that appears and then leaves, and the click sound played
 * on submit. The constructor logs out, so every test starts from the login screen.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests
{
    [Collection("app")]
    public class UiFrameworkTests
    {
        readonly AppFixture app;

        public UiFrameworkTests(AppFixture app)
        {
            this.app = app;
            app.LogOut();
        }

        /// <summary>
        /// Returns the single screen line ending in ", selected". Single throws when no line or
        /// more than one line is marked, so each use also asserts that exactly one element has
        /// focus.
        /// </summary>
        string Selected() => app.Screen().Split('\n').Single(l => l.EndsWith(", selected"));

        [Fact]
        public void TabMovesTheFocusBetweenTheLoginFields()
        {
            app.Execute("key Tab");
            Assert.Contains("loginBox/PasswordInput", Selected());
            app.Execute("key Tab");
            Assert.Contains("loginBox/RememberCheckbox", Selected());
        }

        [Fact]
        public void AFlashMessageAppearsAndGoes()
        {
            app.Execute("type Email rider@sydenor.test");
            app.Execute("type Password not-the-password");
            app.Execute("click LOG IN");
            Assert.Contains("UIFlashMessage/MessageLabel", app.WaitFor("UIFlashMessage/MessageLabel"));

            // Lets 8 seconds of app time pass so the flash message can time out before the screen
            // is read again.
            app.Execute("wait 8");

            Assert.DoesNotContain("UIFlashMessage", app.Screen());
        }

        [Fact]
        public void TheClickSoundPlaysOnSubmit()
        {
            // The sound source's play count is read before and after the key press, so the check
            // counts only the play that Return caused.
            int played = app.OnPlayer(p => Object.FindObjectOfType<Sydenor.UI.Sounds.SoundsController>().GetComponent<AudioSource>().PlayedCount);

            app.Execute("key Return");

            Assert.Equal(played + 1, app.OnPlayer(p => Object.FindObjectOfType<Sydenor.UI.Sounds.SoundsController>().GetComponent<AudioSource>().PlayedCount));
        }
    }
}
