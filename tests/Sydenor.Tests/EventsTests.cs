/*
 * Drives the dashboard's Events tab through the shared app fixture's player commands and reads the
 * results from screen dumps with regular expressions. Registrations are checked directly in the
 * server's store. Each test logs out in the constructor and logs in again, most through
 * OpenTheUpcomingEvents, which pages on to the Upcoming list. Two tests hold or stop a server-side
 * piece (the store's monitor, the time server) and release it in a finally block, so later tests
 * on the same fixture are not left blocked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Sydenor.Backend.Event;
using Sydenor.Backend.Utils;
using Sydenor.UI.Dashboard.Event;
using Xunit;

namespace Sydenor.Tests
{
    // The dashboard's Events tab as a user runs it, against the server's seeded events (a race under way, upcoming races,
    // one with a password, a group ride with a leader, one with an external registration, one for running): the lists
    // after the time sync, registering and unregistering, an event's start list, and the tab without the time server.
    [Collection("app")]
    public class EventsTests
    {
        /// <summary>
        /// Ids of the seeded rider and events, used to ask the server's store about registrations.
        /// </summary>
        const int Rider = 1001, HillClimb = 502, ClubChampionship = 503;

        readonly AppFixture app;

        public EventsTests(AppFixture app)
        {
            this.app = app;
            app.LogOut();
        }

        /// <summary>
        /// Counts exact name labels, so a result of 2 means the event is listed twice, as in My
        /// events and Upcoming at once.
        /// </summary>
        static int Shown(string screen, string eventName) => Regex.Matches(screen, $"eventNameLabel: Text \"{eventName}\"").Count;

        /// <summary>
        /// Returns the text of every matching label in screen order, which is how the sort and
        /// search assertions compare positions.
        /// </summary>
        static string[] Names(string screen, string label) =>
            Regex.Matches(screen, label + ": Text \"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();

        // The Events tab, then its Upcoming list (the current list loads first, each other list when shown).
        string OpenTheUpcomingEvents()
        {
            app.LogInToTheDashboard("rider@sydenor.test", "Rider123!");
            app.Execute("click Events");
            // Waiting for an event of the current list first makes sure the tab has loaded before
            // the paging clicks.
            app.WaitFor("Morning Crit");
            app.Execute("click NextButton");
            app.Execute("click NextButton");
            return app.WaitFor("Club Championship");
        }

        [Fact]
        public void TheEventsTabListsTheEventsOfTheSportAndSearchAndOrderChangeTheList()
        {
            app.LogInToTheDashboard("rider@sydenor.test", "Rider123!");
            app.Execute("click Events");
            string current = app.WaitFor("Morning Crit");
            // On the cycling list the race shows once and the running event not at all; the
            // Running switch then swaps the two.
            Assert.Equal(1, Shown(current, "Morning Crit"));
            Assert.Equal(0, Shown(current, "Treadmill 5K"));

            app.Execute("click Running");
            string running = app.WaitFor("Treadmill 5K");
            Assert.Equal(1, Shown(running, "Treadmill 5K"));
            Assert.Equal(0, Shown(running, "Morning Crit"));
            app.Execute("click Cycling");
            app.WaitFor("Morning Crit");

            app.Execute("click NextButton");
            app.Execute("click NextButton");
            app.WaitFor("Club Championship");
            // Sorting by length in the default order puts Free Friday Sprint before Club
            // Championship; Descending must reverse that.
            app.Execute("click LengthSortButton");
            string[] shortestFirst = Names(app.Screen(), "eventNameLabel");
            app.Execute("click DescendingButton");
            string[] longestFirst = Names(app.Screen(), "eventNameLabel");
            Assert.True(System.Array.IndexOf(shortestFirst, "Free Friday Sprint") < System.Array.IndexOf(shortestFirst, "Club Championship"));
            Assert.True(System.Array.IndexOf(longestFirst, "Club Championship") < System.Array.IndexOf(longestFirst, "Free Friday Sprint"));

            // The search narrows the Upcoming list to the one name containing the typed word.
            app.Execute("type UIInputField sprint");
            Assert.Equal(new[] { "Free Friday Sprint" }, Names(app.Screen(), "eventNameLabel"));
        }

        // The sport switched on the Events tab: the tab takes the new sport before the dashboard reloads the list, so a
        // list past its five minutes asks the server for the new sport's events, even when that answer takes a while.
        [Fact]
        public void SwitchingTheSportAfterTheListExpiredShowsTheNewSportsEventsOnly()
        {
            app.LogInToTheDashboard("rider@sydenor.test", "Rider123!");
            app.Execute("click Events");
            app.WaitFor("Morning Crit");
            app.OnPlayer(p =>
            {
                var events = UnityEngine.Object.FindObjectOfType<EventsDashboardViewController>();
                // The cache is a private field, so reflection reaches it. Marking every entry
                // expired makes the next list request go to the server.
                var cache = typeof(EventsDashboardViewController).GetField("eventCache", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(events);
                ((CacheSync<EventsListFilter, List<EventData>>)cache).SetExpiredAll();
                // OnPlayer needs a result; the 0 is not used.
                return 0;
            });

            Monitor.Enter(app.Server.Store); // the server answers the list once the switch has been handled
            try
            {
                app.Execute("click Running");
            }
            finally
            {
                // Released in finally so the server is not left waiting on the store if the click
                // throws.
                Monitor.Exit(app.Server.Store);
            }
            string running = app.WaitFor("Treadmill 5K");
            Assert.Equal(1, Shown(running, "Treadmill 5K"));
            Assert.Equal(0, Shown(running, "Morning Crit"));
            app.Execute("click Cycling");
            app.WaitFor("Morning Crit");
        }

        [Fact]
        public void RegisteringPutsTheRaceInMyEventsAndUnregisteringTakesItOutAndExternalOnesAndCreateEventOpenTheirPages()
        {
            OpenTheUpcomingEvents();
            app.Execute("click Hill Climb Challenge");
            app.Execute("click Register");
            // Waiting for the Unregister button means the app has the server's answer before the
            // store is checked.
            string registered = app.WaitFor("Unregister");
            Assert.True(app.Server.Store.IsRegistered(HillClimb, Rider));
            Assert.Equal(2, Shown(registered, "Hill Climb Challenge")); // in My events and in Upcoming

            app.Execute("click Unregister");
            // Waiting for the register label with its full text ties the wait to the button itself
            // being back.
            string unregistered = app.WaitFor("registerLabel: Text \"Register\"");
            Assert.False(app.Server.Store.IsRegistered(HillClimb, Rider));
            Assert.Equal(1, Shown(unregistered, "Hill Climb Challenge"));

            app.Execute("click Gran Fondo Qualifier");
            // For this event the action button opens its external registration page, and Create
            // event opens a page under the server's web path; the last two opened URLs are checked
            // in that order.
            app.Execute("click ActionButton");
            app.Execute("click Create event");
            var opened = app.OnPlayer(p => UnityEngine.Application.OpenedUrls.ToArray());
            Assert.Equal("https://granfondo.example/register/qualifier", opened[^2]);
            Assert.StartsWith(app.Server.Url + "web/", opened[^1]);
        }

        [Fact]
        public void ARaceWithAPasswordAsksForItAndAWrongOneShowsTheErrorAndTheRightOneRegisters()
        {
            OpenTheUpcomingEvents();
            app.Execute("click Club Championship");
            app.Execute("click Register");
            // A race with a password shows this dialog instead of registering at once.
            Assert.Contains("RacePasswordDialog/dialogTitleLabel: Text \"Password required for this race\"", app.WaitFor("RacePasswordDialog"));
            app.Execute("type UIInputField wrong");
            app.Execute("click OK");
            Assert.Contains("MessageLabel: Text \"Wrong password.\"", app.WaitFor("Wrong password."));
            // The wrong password must leave the store unchanged.
            Assert.False(app.Server.Store.IsRegistered(ClubChampionship, Rider));

            app.Execute("click Register");
            app.WaitFor("RacePasswordDialog");
            app.Execute("type UIInputField club2026");
            app.Execute("click OK");
            app.WaitFor("Unregister");
            Assert.True(app.Server.Store.IsRegistered(ClubChampionship, Rider));
            // Unregistering again leaves the server as the test found it, so a later run finds the
            // Register button.
            app.Execute("click Unregister");
            app.WaitFor("registerLabel: Text \"Register\"");
        }

        [Fact]
        public void AnEventsDetailAndStartListShowTheRacersWithSearchAndOrderAndTheGroupRideLeaderFirst()
        {
            OpenTheUpcomingEvents();
            app.Execute("click Sunday Social Ride");
            string detail = app.WaitFor("EventDetailView");
            Assert.Contains("EventDetailView/raceInfo/UILabel: Text \"Sunday Social Ride\"", detail);
            Assert.Contains("EventDetailView/raceInfo/UILabel: Text \"by dieselden\"", detail);
            // The riders count matches the three start-list entries checked below.
            Assert.Contains("EventDetailView/raceRidersLabel/UILabel: Text \"3\"", detail);

            app.Execute("click StartListButton");
            string startList = app.WaitFor("RacersListItemView");
            // The default order puts the group ride's leader first.
            Assert.Equal(new[] { "dieselden", "alpinista", "cadence_cleo" }, Names(startList, "RacersListItemView/nameLabel"));
            app.Execute("click FtpSortButton");
            app.Execute("click AscendingButton");
            // Ordering by FTP ascending reorders the others, while the leader stays at the top.
            Assert.Equal(new[] { "dieselden", "cadence_cleo", "alpinista" }, Names(app.Screen(), "RacersListItemView/nameLabel"));
            app.Execute("type UIInputField alp");
            // The search keeps only the names containing the typed text.
            Assert.Equal(new[] { "alpinista" }, Names(app.Screen(), "RacersListItemView/nameLabel"));
            app.Execute("click CloseButton");
        }

        [Fact]
        public void WithoutTheTimeServerTheTabShowsTheConnectionFailureAndRetryLoadsTheListsOnceItAnswers()
        {
            app.LogInToTheDashboard("rider@sydenor.test", "Rider123!");
            // With the time server down, the tab's time sync fails; the finally restarts it so
            // other tests are not left without it.
            app.TimeServer.Stop();
            string failed;
            try
            {
                app.Execute("click Events");
                failed = app.WaitFor("Retry");
            }
            finally
            {
                app.TimeServer.Restart();
            }
            Assert.Contains("MessageLabel: Text \"Cannot connect to the multiplayer server.\"", failed);
            // No event list is shown behind the failure message.
            Assert.Equal(0, Shown(failed, "Morning Crit"));

            app.Execute("wait 1"); // the user takes a moment: the dashboard's own time sync attempts end on the answering server
            app.Execute("click Retry");
            // Retry loads the lists again now that the time server answers.
            Assert.Equal(1, Shown(app.WaitFor("Morning Crit"), "Morning Crit"));
        }
    }
}
