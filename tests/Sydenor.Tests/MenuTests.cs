/*
 * Most tests here start their own player run with RunPlayer on a fresh data folder, feeding it a
 * newline-separated command script and asserting on its whole output. NewAccount adds a server
 * account and returns the script that logs it in and picks cycling with a road bike. The simulator
 * test instead uses the shared app. It logs out and in by itself and restores the simulator
 * setting and screens in a finally block.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using Caliburn.Micro;
using Sydenor.Backend.DeviceSet;
using Xunit;

namespace Sydenor.Tests
{
    // The dashboard menu's own screens (ride settings, about, exit) and the debug bar, as a user runs them.
    [Collection("app")]
    public class MenuTests
    {
        /// <summary>
        /// Path prefix of the ride settings' route section in screen dumps; the settings assertions
        /// append a control name to it.
        /// </summary>
        const string Settings = "Canvas/Screens/SettingsScreenDesktop/settingsScrollView/Viewport/Content/SettingsViewDesktop/routeSettingsLayout/";

        readonly AppFixture app;

        public MenuTests(AppFixture app)
        {
            // No logout here: only the last test uses the shared app, and it logs out by itself.
            this.app = app;
        }

        // A new account on the server; returns the player commands that log it in on a new data folder.
        string NewAccount(Action<Server.User> setUp = null)
        {
            string name = "m" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var user = app.Server.Store.AddUser(name + "@sydenor.test", "Secret123!", name);
            // setUp runs before the script is played, so profile changes are in place at the first
            // login.
            setUp?.Invoke(user);
            // The waits give each screen time to load before the next click.
            return $"type Email {name}@sydenor.test\ntype Password Secret123!\nclick LOG IN\nwait 3\nclick Cycling\nwait 2\nclick Road bike\nwait 4\n";
        }

        /// <summary>
        /// Each call gives an unused folder under the fixture's data root, so the player starts
        /// with no saved login or settings.
        /// </summary>
        string NewDataDir() => Path.Combine(app.DataRoot, "menu-" + Guid.NewGuid().ToString("N"));

        // The units are the profile's (the ride settings of this version have none): an imperial account sees miles; the
        // graphics quality chosen in the ride settings is kept by the app, both across a restart.
        [Fact]
        public void TheGraphicsQualityChosenInRideSettingsAndTheImperialUnitsAreKeptAcrossARestart()
        {
            string dataDir = NewDataDir();
            string logIn = NewAccount(u => u.Profile["units"] = "english-US");
            string openSettings = "click menuButton\nwait 1\nclick inRideSettingsButtonView\nwait 1\n";

            // The first run logs in, dumps the dashboard with the route in miles, then chooses Low
            // graphics and quits.
            string first = app.RunPlayer(dataDir, logIn + "screen\n" + openSettings + "click GraphicsQualityDropdown\nclick Low\nwait 1\nquit\n");
            Assert.Contains("routeLengthLabel/UILabel: Text \"9.62 mi\"", first);

            // The second run on the same folder has no login commands; it relies on what the first
            // run kept there.
            string second = app.RunPlayer(dataDir, "wait 3\nscreen\n" + openSettings + "screen\nquit\n");
            Assert.Contains("RouteDetailViewDesktop/routeLengthClimb/routeLengthLabel/UILabel: Text \"9.62 mi\"", second);
            Assert.Contains(Settings + "GraphicsQualityDropdown/UILabel: Text \"Low\"", second);
        }

        [Fact]
        public void AboutShowsTheVersionAndItsLinksAndExitQuitsTheProgram()
        {
            string output = app.RunPlayer(NewDataDir(), NewAccount() + "click menuButton\nwait 1\nclick aboutButtonView\nwait 1\nscreen\n" +
                                                         "click CloseButton\nwait 1\nclick exitButtonView\nwait 2\nscreen\n");

            Assert.Contains("AboutScreenDesktop/UIView/UILabel: Text \"Version\"", output);
            Assert.Contains("AboutScreenDesktop/UIView/UILabel: Text \"3.0.0.0\"", output);
            Assert.Contains("AboutScreenDesktop/UIView/UIRect/UILabel: Button, Text \"Visit our website\"", output);
            Assert.Contains("AboutScreenDesktop/UIView/UIRect/UILabel: Button, Text \"Licences of third-party libraries\"", output);
            Assert.Contains("AboutScreenDesktop/UIView/UILabel: Text \"The app is up to date.\"", output);
            Assert.DoesNotContain("MenuScreen", output); // the program had ended before the last screen command
        }

        // ShowDebugBar = true in the app's config.ini adds the debug bar at the start.
        [Fact]
        public void TheDebugBarShowsTheFpsTheMemoryAndTheCacheEntries()
        {
            string dataDir = NewDataDir();
            // config.ini goes into the company and product folders inside the data folder before
            // the player starts.
            string appDir = Path.Combine(dataDir, UnityEngine.Application.companyName, UnityEngine.Application.productName);
            Directory.CreateDirectory(appDir);
            File.WriteAllText(Path.Combine(appDir, "config.ini"), "ShowDebugBar = true\n");

            string output = app.RunPlayer(dataDir, "wait 1\nscreen\nclick DebugBarView\nclick cacheButton\nwait 1\nscreen\nclick CloseButton\n" +
                                                   "click DebugBarView\nclick memoryButton\nwait 1\nscreen\nquit\n");

            // The FPS shows one decimal, as in 59.8, and the memory label reads like A:12.3 MB
            // R:45.6 MB.
            Assert.Matches("Canvas/DebugBar/DebugBarView/fpsLabel: Text \"[0-9]+\\.[0-9]\"", output);
            Assert.Matches("Canvas/DebugBar/DebugBarView/memoryLabel: Text \"A:[0-9.]+ [KMG]?B R:[0-9.]+ [KMG]?B\"", output);
            // Each of these six cache names must be listed on the cache screen.
            foreach (string cache in new[] { "Routes", "Workouts", "Challenges", "Activities", "AR", "User" })
                Assert.Contains($"Canvas/Screens/CacheScreenDesktop/cacheListView/Viewport/Content/CacheListViewItem/nameLabel: Text \"{cache}\"", output);
            Assert.Contains("Canvas/Screens/MemoryScreenDesktop/TitleViewDesktop/titleLabel/UILabel: Text \"Memory\"", output);
        }

        // The simulator switches are there only for a user whose roles allow simulators (UserData.CanUseSimulators).
        [Fact]
        public void OnlyAnAdvancedUserHasTheSimulatorSwitchesWhichTurnTheSimulatorOn()
        {
            app.LogOut();
            app.LogInToTheDashboard("rider@sydenor.test", "Rider123!");
            app.Execute("click menuButton");
            app.Execute("click inRideSettingsButtonView");
            // The seeded rider has no simulator role, so the toggle is absent once the settings
            // have loaded.
            Assert.DoesNotContain("SimulatorEnabledToggle", app.WaitFor("GraphicsQualityDropdown"));
            // Two closes leave the settings and then the menu.
            app.Execute("click CloseButton");
            app.Execute("click CloseButton");

            app.LogOut();
            string name = "m" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var user = app.Server.Store.AddUser(name + "@sydenor.test", "Secret123!", name);
            // The advanced role is set before logging in, so the app reads it with the profile.
            user.Profile["roles"] = new JsonArray("advanced");
            app.LogInToTheDashboard(user.Email, "Secret123!");
            app.Execute("click menuButton");
            app.Execute("click inRideSettingsButtonView");
            string settings = app.WaitFor("SimulatorEnabledToggle");
            Assert.Contains(Settings + "simulatorEnabledLabel: Text \"Simulator\"", settings);
            // The toggle starts off for the new account.
            Assert.Contains(Settings + "SimulatorEnabledToggleContainer/SimulatorEnabledToggle: Toggle off", settings);

            try
            {
                app.Execute("click SimulatorEnabledToggle");
                app.Execute("click SimulatorPowerDropdown");
                app.Execute("click 200");
                Assert.Contains(Settings + "SimulatorPowerDropdown/UILabel: Text \"200\"", app.Screen());
                // The player's device manager holds both the switch and the chosen power.
                Assert.Equal((true, 200), app.OnPlayer(p => (IoC.Get<DeviceSetManager>().UseSimulators, IoC.Get<DeviceSetManager>().SimulatorPower)));
            }
            finally
            {
                // The finally turns the simulator off in the app and closes both screens, so later
                // tests on the shared app do not ride with it on.
                app.OnPlayer(p => IoC.Get<DeviceSetManager>().UseSimulators = false);
                app.Execute("click CloseButton");
                app.Execute("click CloseButton");
            }
        }
    }
}
