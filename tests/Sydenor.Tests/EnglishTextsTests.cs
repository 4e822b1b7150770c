/*
 * Walks a logged-in rider from the dashboard through the screens it opens and back. After each
 * step it checks that the expected screen is up and that no text appears as a word between
 * exclamation marks.
 */
using Xunit;

namespace Sydenor.Tests
{
    // The English texts of Resources/I18n on the screens a rider opens from the dashboard: a key missing from its bundle
    // would show as "!key!".
    [Collection("app")]
    public class EnglishTextsTests
    {
        readonly AppFixture app;

        /// <summary>
        /// Logging out here makes each test start from the login screen, whatever the previous test
        /// on the shared app left.
        /// </summary>
        public EnglishTextsTests(AppFixture app)
        {
            this.app = app;
            app.LogOut();
        }

        /// <summary>
        /// Runs the command and waits until the marker appears. It then lets one more second pass
        /// and checks the output of that wait together with a fresh screen dump, so texts filled in
        /// a frame late are also seen.
        /// </summary>
        void Visit(string command, string shown)
        {
            app.Execute(command);
            string screen = app.WaitFor(shown);
            Assert.Contains(shown, screen);
            Assert.DoesNotMatch(@"!\w+!", app.Execute("wait 1") + app.Screen());
        }

        [Fact]
        public void TheDashboardAndTheScreensItOpensShowNoMissingText()
        {
            app.LogInToTheDashboard("rider@sydenor.test", "Rider123!");

            Visit("wait 1", "RouteDashboardViewDesktop");
            Visit("click ChangeButton", "ChangeRouteScreenDesktop");
            Visit("key Escape", "RouteDashboardViewDesktop");
            Visit("click Events", "EventsDashboardViewDesktop");
            Visit("click Routes", "RouteDashboardViewDesktop");
            Visit("click Workouts", "SelectWorkoutScreen");
            Visit("key Escape", "DashboardScreenDesktop");
            Visit("click menuButton", "MenuScreen");
            Visit("click inRideSettingsButtonView", "SettingsScreenDesktop");
            Visit("key Escape", "MenuScreen");
        }
    }
}
