/*
 * Runs the account flows through the shared app fixture: each test drives the player with screen
 * commands (click, type, wait) and reads back the screen text that WaitFor returns. Some tests
 * also check or change the fake server's user store directly, on the server side of the same run.
 * Every test starts from the login screen, because the constructor logs out first.
 */
using Xunit;

namespace Sydenor.Tests
{
    // Remembered users, sign-up with the profile, log out and the Facebook login, from the login screen as a user runs them.
    [Collection("app")]
    public class AccountTests
    {
        readonly AppFixture app;

        /// <summary>
        /// xUnit builds a new instance for every test, so LogOut runs before each test and no test
        /// inherits another's session.
        /// </summary>
        public AccountTests(AppFixture app)
        {
            this.app = app;
            app.LogOut();
        }

        [Fact]
        public void ARememberedUserLogsInByAClickAndLogsOutFromTheMenu()
        {
            app.LogInToTheDashboard("rider@sydenor.test", "Rider123!");
            Assert.Contains("nameLabel: Text \"rider\"", app.WaitFor("nameLabel: Text \"rider\""));

            app.Execute("click menuButton");
            app.Execute("click logoutButtonView");
            string login = app.WaitFor("UserListViewItem");
            Assert.Contains("LoginScreenDesktop", login);
            Assert.Contains("UserListViewItem/UILabel: Text \"rider\"", login);

            // The remembered "rider" entry logs in on a single click with no password typed, so
            // the test asserts the dashboard label and that the login screen is gone.
            app.Execute("click rider");

            string screen = app.WaitFor("nameLabel: Text \"rider\"");
            Assert.Contains("nameLabel: Text \"rider\"", screen);
            Assert.DoesNotContain("LoginScreenDesktop", screen);
        }

        [Fact]
        public void ARefreshTokenRefusedByTheApiLogsTheUserOut()
        {
            app.LogInToTheDashboard("rider@sydenor.test", "Rider123!");
            app.WaitFor("nameLabel: Text \"rider\"");
            var user = app.Server.Store.FindByLogin("rider@sydenor.test");
            // Revoking the refresh tokens and then expiring the access tokens means the next
            // refresh cannot succeed, and the API's refusal should end the session.
            app.Server.Store.RevokeTokens(user.Id);
            app.Server.Store.ExpireAccessTokens();

            // RefreshUser runs on the player side, with the user manager resolved from the
            // Caliburn.Micro container, instead of waiting for the app to refresh on its own.
            app.OnPlayer(p => Caliburn.Micro.IoC.Get<Sydenor.Backend.User.IUserManager>().RefreshUser());

            string screen = app.WaitFor("You have been logged out.");
            Assert.Contains("You have been logged out.", screen);
            Assert.Contains("LoginScreenDesktop", screen);
        }

        [Fact]
        public void SignUpCompletesTheProfileAndChoosesTheSport()
        {
            app.Execute("click SIGN UP");
            app.WaitFor("emailInput");
            app.Execute("type emailInput new.rider@sydenor.test");
            app.Execute("type passwordInput Secret123!");
            app.Execute("type confirmPasswordInput Secret123!");
            app.Execute("click SIGN UP");
            app.WaitFor("Nickname");

            app.Execute("type Nickname rider");
            Assert.Contains("This nickname is taken.", app.WaitFor("This nickname is taken."));

            foreach (string command in new[] { "type Nickname newrider", "wait 1", "click Female", "click Metric", "click DayDropdown", "click 15",
                         "click MonthDropdown", "click May", "click YearDropdown", "click 1990", "type Weight [kg] 70", "click UIButton", "click Andorra", "click CONTINUE" })
                app.Execute(command);
            Assert.Contains("SportProfileSelectionScreen", app.WaitFor("SportProfileSelectionScreen"));
            app.Execute("click Cycling");
            app.WaitFor("Road bike");
            app.Execute("click Road bike");

            Assert.Contains("nameLabel: Text \"newrider\"", app.WaitFor("nameLabel: Text \"newrider\""));
            var stored = app.Server.Store.FindByLogin("new.rider@sydenor.test");
            Assert.Equal("newrider", stored.Username);
            // Picking Andorra in the country list is stored in the profile as countryid "ad".
            Assert.Equal("ad", stored.Profile["countryid"]?.ToString());
        }

        [Fact]
        public void FacebookLogsInThroughTheBrowserAndTheLocalListener()
        {
            // No credentials are typed here; the login leads straight to sport selection, and the
            // dashboard then shows the "fbrider" account.
            app.Execute("click facebookButton");

            Assert.Contains("SportProfileSelectionScreen", app.WaitFor("SportProfileSelectionScreen"));
            app.Execute("click Cycling");
            app.WaitFor("Road bike");
            app.Execute("click Road bike");
            Assert.Contains("nameLabel: Text \"fbrider\"", app.WaitFor("nameLabel: Text \"fbrider\""));
        }
    }
}
