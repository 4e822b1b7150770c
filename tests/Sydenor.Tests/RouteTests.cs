/*
 * Each test drives the player with the fixture's text commands (click, type, key, wait) and checks
 * the screen dump that WaitFor or Screen returns. Some checks also query the player directly
 * through OnPlayer, or the test server's store. Most tests log in as a fresh user so that no
 * settings carry over between them. The restart test makes its own account instead and runs the
 * player twice on one data directory. Names turns a dump into the ordered label texts that the
 * list assertions compare.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Sydenor.Backend.Route;
using Sydenor.UI.Common.AltitudeChart;
using Xunit;

namespace Sydenor.Tests
{
    // The dashboard's route content as a new user runs it, against the server's seeded routes (Yvonand - Payerne and
    // Lake Geneva Promenade in Switzerland, Provance - Francie among the climbs, two running routes), other riders' past
    // rides on Yvonand - Payerne, the recommendations and the challenges.
    [Collection("app")]
    public class RouteTests
    {
        /// <summary>
        /// Yvonand is the route id used to read the saved virtual partners back, and ClimbChallenge
        /// is the challenge id looked up in the server's store after Join.
        /// </summary>
        const int Yvonand = 78174, ClimbChallenge = 302;

        readonly AppFixture app;

        public RouteTests(AppFixture app)
        {
            this.app = app;
            // The fixture is shared across the "app" collection, so this puts each test back on
            // the login screen whatever the previous test left behind.
            app.LogOut();
        }

        Server.User LogInAsANewUser() => app.LogInAsANewUser();

        /// <summary>
        /// Collects the quoted text of every dump entry ending in the given label, in dump order.
        /// For example, a line ending `CategoryView/UILabel: Text "Popular"` gives "Popular". It
        /// returns an empty array when nothing matches.
        /// </summary>
        static string[] Names(string screen, string label) =>
            Regex.Matches(screen, label + ": Text \"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public void TheRouteTabShowsTheSelectedRouteFromTheServerAndRunningShowsTheRunningRoute()
        {
            LogInAsANewUser();

            string dashboard = app.WaitFor("live riders");
            Assert.Contains("routeNameLabel: Text \"Yvonand - Payerne\"", dashboard);
            Assert.Contains("routeLengthLabel/UILabel: Text \"15.48 km\"", dashboard);
            Assert.Contains("routeClimbLabel/UILabel: Text \"102 m\"", dashboard);
            Assert.Contains("liveRacersLabel/UILabel: Text \"0 live riders\"", dashboard); // nobody in the route's room
            Assert.True(app.OnPlayer(p => UnityEngine.Object.FindObjectOfType<BaseAltitudeChartView>() is { HiddenInHierarchy: false }));

            app.Execute("click Running");
            string running = app.WaitFor("IronMan Barcelona Running Course");
            Assert.Contains("routeLengthLabel/UILabel: Text \"10.69 km\"", running);
            // The running route takes the place of the cycling one rather than being listed beside
            // it.
            Assert.DoesNotContain("Yvonand - Payerne", running);
            app.Execute("click Cycling");
            app.WaitFor("Yvonand - Payerne");
        }

        [Fact]
        public void ChangeRouteListsTheCategoriesOfTheSportTheirRoutesOrderedAndTheSearchedOnes()
        {
            LogInAsANewUser();
            app.Execute("click Change");
            string categories = app.WaitFor("Switzerland");
            // These three categories come from the seeded routes and must appear in this order.
            Assert.Equal(new[] { "Popular", "Switzerland", "Climbs" }, Names(categories, "CategoryView/UILabel"));

            app.Execute("click Switzerland");
            Assert.Equal(new[] { "Lake Geneva Promenade", "Yvonand - Payerne" }, Names(app.WaitFor("Lake Geneva Promenade"), "RouteViewDesktop/nameLabel"));
            // Sorting by distance, then descending, puts the longer Yvonand - Payerne first, ahead
            // of the name order seen above.
            app.Execute("click DistanceButton");
            app.Execute("click SortDescendingButton");
            Assert.Equal(new[] { "Yvonand - Payerne", "Lake Geneva Promenade" }, Names(app.Screen(), "RouteViewDesktop/nameLabel"));

            app.Execute("click searchButton");
            app.Execute("type UIInputField provance");
            Assert.Equal(new[] { "Provance - Francie" }, Names(app.WaitFor("Provance - Francie"), "RouteViewDesktop/nameLabel"));
            app.Execute("type UIInputField nowhere");
            string none = app.WaitFor("No routes found");
            Assert.Contains("RouteListView/UILabel: Text \"No routes found.\"", none);
            Assert.Empty(Names(none, "RouteViewDesktop/nameLabel"));
            app.Execute("key Escape");
        }

        // The training mode and the route picked in Change route are the user's settings: a new start shows them.
        [Fact]
        public void ThePickedRouteAndTheTimeTrialModeAreKeptAcrossARestart()
        {
            // A random name keeps the account unique on every run, because the store keeps users
            // from earlier tests.
            string name = "r" + Guid.NewGuid().ToString("N").Substring(0, 10);
            app.Server.Store.AddUser(name + "@sydenor.test", "Secret123!", name);
            // Both RunPlayer calls use this directory, so the second start can see only what the
            // first one saved there.
            string dataDir = Path.Combine(app.DataRoot, "routes-" + Guid.NewGuid().ToString("N"));
            string logIn = $"type Email {name}@sydenor.test\ntype Password Secret123!\nclick LOG IN\nwait 3\n";

            // The first run picks the sport, bike, mode and route, then quits, which ends that
            // player.
            app.RunPlayer(dataDir, logIn + "click Cycling\nwait 2\nclick Road bike\nwait 4\nclick Time trial\nwait 1\n" +
                                   "click Change\nwait 3\nclick Climbs\nwait 2\nclick Provance - Francie\nwait 3\nquit\n");
            // The second run only logs in and dumps the screen, so anything shown here was
            // restored rather than picked.
            string screen = app.RunPlayer(dataDir, logIn + "wait 3\nscreen\nquit\n");

            Assert.Contains("RouteDetailViewDesktop/routeInfo/routeNameLabel: Text \"Provance - Francie\"", screen);
            // "on #2" means the second toggle item, labelled Time trial, is the one switched on.
            Assert.Contains("TrainingModeToggleBar/UIToggleBarTextItem: Button, on #2\n" +
                            "Canvas/Screens/DashboardScreenDesktop/Content/RouteDashboardViewDesktop/TrainingModeToggleBar/UIToggleBarTextItem/Label: Text \"Time trial\" #2", screen);
        }

        [Fact]
        public void ARecommendedRouteIsSelectedByAClick()
        {
            LogInAsANewUser();
            app.WaitFor("Lake Geneva Promenade");
            app.Execute("click Lake Geneva Promenade");
            Assert.Contains("routeNameLabel: Text \"Lake Geneva Promenade\"", app.WaitFor("routeNameLabel: Text \"Lake Geneva Promenade\""));
        }

        [Fact]
        public void TheChosenVirtualPartnersAreSavedAndShownOnTheTile()
        {
            LogInAsANewUser();
            app.Execute("click Edit");
            string partners = app.WaitFor("zoe");
            // The partner labels alternate between name and level, so the even indices hold the
            // four names.
            Assert.Equal(new[] { "bernard", "anna.k", "mike_r", "zoe" }, Names(partners, "VirtualPartnerView/UILabel").Where((n, i) => i % 2 == 0));

            app.Execute("click zoe");
            app.Execute("type UIInputField an");
            app.Execute("click UIButton");
            // This waits for text that is not expected to appear, which makes it a pause of up to
            // one second before the screen is read.
            app.WaitFor("never", 1f);
            Assert.Equal(new[] { "anna.k", "Pro", "zoe", "Amateur" }, Names(app.Screen(), "VirtualPartnerView/UILabel"));

            app.Execute("click anna.k");
            app.Execute("click CloseButton");
            Assert.Contains("virtualPartnersLabel/UILabel: Text \"2 virtual partners\"", app.WaitFor("2 virtual partners"));
            // Reading back from the player's RouteManager for the route shows the choice was
            // saved, in the order the partners were clicked.
            Assert.Equal(new[] { "zoe", "anna.k" },
                app.OnPlayer(p => Caliburn.Micro.IoC.Get<RouteManager>().LoadChosenVirtualPartners(Yvonand).Select(vp => vp.UserName).ToArray()));
        }

        [Fact]
        public void JoiningAChallengeIsRecordedByTheServerAndTheTileShowsItJoined()
        {
            var user = LogInAsANewUser();
            string tile = app.WaitFor("Climb 2000 m");
            Assert.Contains("ChallengeView/titleLabel: Text \"Swiss Lakes Week\"", tile);
            // The tile shows only some of the seeded challenges.
            Assert.DoesNotContain("Autumn Classic", tile);

            app.Execute("click Join");
            Assert.Contains("progressInfoLabel: Text \"You are registered\"", app.WaitFor("You are registered"));
            // The join is confirmed on the server's side for this user's id, not only on the tile.
            Assert.True(app.Server.Store.IsInChallenge(user.Id, ClimbChallenge));
        }

        [Fact]
        public void ARouteListedButNotDownloadedShowsTheErrorMessageWhenPickedWithoutTheServer()
        {
            LogInAsANewUser();
            app.Execute("click Change");
            app.WaitFor("Climbs");
            app.Execute("click Climbs");
            app.WaitFor("Provance - Francie");
            // The server is stopped after the list has loaded, so the route is still listed but
            // its download fails.
            app.Server.Stop();
            try
            {
                app.Execute("click Provance - Francie");
                Assert.Contains("MessageLabel: Text \"The route could not be downloaded.\"", app.WaitFor("could not be downloaded"));
            }
            finally
            {
                // Restarting in finally gives the tests that follow a running server even when the
                // assertion above fails.
                app.Server.Restart();
            }
        }
    }
}
