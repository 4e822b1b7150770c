/*
 * Each test starts from the login screen on the one player that the "app" collection shares. Some
 * tests drive that shared player through AppFixture. Tests of start-up behaviour instead run a
 * separate player process on a fresh data folder, point it at the same server, and read its
 * printed screens. WithVersionFile, SetFeatures and SetTranslations change the shared server's
 * data for one run and put it back in a finally block, so later tests see it unchanged. Results
 * are read from screen dumps, from Backtrace JSON files under a data folder, and from the server's
 * analytics hits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Sydenor.Tests
{
    // The background services from the start: the network status, the self-update, the feature flags, the translations,
    // the crash reports and the analytics. What runs at the start only (the update check, the first translations refresh)
    // runs in the player program itself, started on a new data folder against the server stand-in.
    [Collection("app")]
    public class BackgroundServicesTests
    {
        /// <summary>
        /// Relative to the server's DataDir; WithVersionFile rewrites this file for the length of
        /// one action.
        /// </summary>
        const string VersionFile = "update/ar_mac_update.txt";

        readonly AppFixture app;

        public BackgroundServicesTests(AppFixture app)
        {
            this.app = app;
            // Logging out here resets whatever screen the previous test in the shared collection
            // left behind.
            app.LogOut();
        }

        /// <summary>
        /// Only a name: the folder is not created here but passed to RunPlayer as the player's
        /// --data folder, so each run starts with no saved state.
        /// </summary>
        static string NewDataDir() => Path.Combine(Path.GetTempPath(), "sydenor-tests-" + Guid.NewGuid().ToString("N"));

        // Runs the action with the server's version file replaced by the given text, then puts the file back.
        void WithVersionFile(string text, Action action)
        {
            string path = Path.Combine(app.Server.DataDir, VersionFile);
            // The original text is read before the write so the finally block can restore it even
            // when an assertion inside the action throws.
            string original = File.ReadAllText(path);
            File.WriteAllText(path, text);
            try
            {
                action();
            }
            finally
            {
                File.WriteAllText(path, original);
            }
        }

        /// <summary>
        /// Gathers the text of every .json file in any folder named "backtrace" at any depth under
        /// dataRoot; the result is an empty array when there is none.
        /// </summary>
        static string[] BacktraceReports(string dataRoot) =>
            Directory.GetDirectories(dataRoot, "backtrace", SearchOption.AllDirectories)
                .SelectMany(d => Directory.GetFiles(d, "*.json")).Select(File.ReadAllText).ToArray();

        [Fact]
        public void TheTopBarShowsTheNetworkDownWhileTheServerIsStoppedAndUpWhenItIsBack()
        {
            app.LogInToTheDashboard("rider@sydenor.test", "Rider123!");
            app.Execute("click Workouts");
            // The connected icon is awaited first, so the disconnected icon later is a change from
            // a known state.
            Assert.Contains("networkConnectionStatusIcon: Image \"icon-network-connected\"", app.WaitFor("networkConnectionStatusIcon: Image \"icon-network-connected\""));

            app.Server.Stop();
            try
            {
                Assert.Contains("networkConnectionStatusIcon: Image \"icon-network-disconnected\"", app.WaitFor("icon-network-disconnected", 60f));
            }
            finally
            {
                // The restart sits in finally so the shared server comes back for later tests even
                // when the wait for the disconnected icon fails.
                app.Server.Restart();
            }

            Assert.Contains("networkConnectionStatusIcon: Image \"icon-network-connected\"", app.WaitFor("icon-network-connected", 60f));
        }

        [Fact]
        public void ANewerVersionShowsTheFlashMessageAndTheChangelogAndDownloadsTheInstallerWithProgress()
        {
            string data = NewDataDir();
            string screens = null;
            // The player prints three screens: after start, after Update is clicked, and after
            // three more seconds. The assertions search all three together, so each text may come
            // from any one of them.
            WithVersionFile("version: 3.1.0\nurl: {server}/update/SydenorInstaller.dmg\ndescription:\n\nSydenor 3.1.0\n#en\nFaster route loading.\n#cs\nRychlejší načítání tras.\n",
                () => screens = app.RunPlayer(data, "wait 1\nscreen\nclick Update\nscreen\nwait 3\nscreen\nquit\n"));

            Assert.Contains("MessageLabel: Text \"A new version is available. (3.1.0)\"", screens);
            Assert.Contains("UpdateScreen/UIView/UIScrollView/Viewport/Content/UILabel: Text \"Faster route loading.", screens);
            // Any downloaded amount over 64 kB matches, so the test does not depend on how far the
            // download got when the screen was taken.
            Assert.Matches("UpdateScreen/UIView/UILabel: Text \"\\d+ kB / 64 kB\"", screens);
            Assert.Contains("UpdateScreen/UIView/UIButton/UILabel: Text \"Install\"", screens);
            // Single fails on zero or several copies; the length check against the server's file
            // shows that the whole installer was written.
            string installer = Directory.GetFiles(data, "SydenorInstaller.dmg", SearchOption.AllDirectories).Single();
            Assert.Equal(new FileInfo(Path.Combine(app.Server.DataDir, "update/SydenorInstaller.dmg")).Length, new FileInfo(installer).Length);
        }

        [Fact]
        public void TheCurrentVersionShowsNoUpdate()
        {
            string screen = app.RunPlayer(NewDataDir(), "wait 1\nscreen\nquit\n");

            Assert.Contains("LoginScreenDesktop", screen);
            Assert.DoesNotContain("A new version is available.", screen);
        }

        [Fact]
        public void AVersionFileWithoutTheInstallerUrlShowsNoUpdateAndIsReportedToBacktrace()
        {
            string data = NewDataDir();
            string screen = null;
            // The version file has no url line.
            WithVersionFile("version: 9.0.0\ndescription:\n\nNo installer\n", () => screen = app.RunPlayer(data, "wait 1\nscreen\nquit\n"));

            Assert.Contains("LoginScreenDesktop", screen);
            Assert.DoesNotContain("A new version is available.", screen);
            // Only reports in this run's own data folder count.
            Assert.Contains(BacktraceReports(data), r => r.Contains("Server version file incomplete."));
        }

        [Fact]
        public void WithTheServerDownTheAppStartsToTheLoginScreenWithoutAnUpdate()
        {
            // A free port is taken and then released, so nothing listens there and the player's
            // requests to that address fail.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string screen = app.RunPlayer(NewDataDir(), "wait 1\nscreen\nquit\n", $"http://127.0.0.1:{port}/");

            Assert.Contains("LoginButton: Button", screen);
            Assert.DoesNotContain("A new version is available.", screen);
        }

        [Fact]
        public void TheLoginAsksForAnEmailOnlyWithTheFeatureFlagOnAndForAnEmailOrUserNameWithItOff()
        {
            // on in the seed data: the running app asks for an email
            Assert.Contains("NameInput: InputField \"\" placeholder \"Email\"", app.WaitFor("placeholder \"Email\""));

            // SetFeatures returns the previous values, which the finally block passes back.
            string[] original = app.Server.Store.SetFeatures("anonymous");
            string screen;
            try
            {
                screen = app.RunPlayer(NewDataDir(), "wait 2\nscreen\nquit\n");
            }
            finally
            {
                app.Server.Store.SetFeatures("anonymous", original);
            }

            Assert.Contains("NameInput: InputField \"\" placeholder \"Email or user name\"", screen);
        }

        [Fact]
        public void AServedTranslationReplacesTheShippedTextAfterTheRefresh()
        {
            // The returned original JSON is what the finally block restores; the served file holds
            // one Czech string.
            string original = app.Server.Store.SetTranslations(
                "[{\"fileName\":\"Other\",\"locales\":[{\"twoLetterCodeIso\":\"cs\",\"langName\":\"Čeština\",\"content\":{\"loginRememberMeCheckbox\":\"Zapamatovat si mě\"}}]}]");
            string screens;
            try
            {
                screens = app.RunPlayer(NewDataDir(), "screen\nclick languageDropdown\nclick Čeština\nwait 1\nscreen\nquit\n");
            }
            finally
            {
                app.Server.Store.SetTranslations(original);
            }

            // Each screen dump contains loginBox/NameInput, so its last occurrence splits the
            // output. The text before it is the first screen, with the shipped English text; the
            // text after it is the screen after the language change. The check last > 0 fails when
            // the marker is missing and prints the output as the message.
            int last = screens.LastIndexOf("loginBox/NameInput", StringComparison.Ordinal);
            Assert.True(last > 0, screens);
            Assert.Contains("RememberLabel: Text \"Remember me\"", screens.Substring(0, last));
            Assert.Contains("languageDropdown/UILabel: Text \"Čeština\"", screens.Substring(last));
            Assert.Contains("RememberLabel: Text \"Zapamatovat si mě\"", screens.Substring(last));
        }

        [Fact]
        public void AnErrorReachesBacktraceAndAScreenShownReachesTheAnalytics()
        {
            // The error is logged on the player's main thread. Running half a second of frames
            // gives the report time to be written before the files are read.
            app.OnPlayer(p =>
            {
                PeldaRia.Logging.SydenorLogger.GetLogger(typeof(Sydenor.UI.UIController)).Error("Background services test error");
                p.Run(0.5f);
                return 0;
            });
            Assert.Contains(BacktraceReports(app.DataRoot), r => r.Contains("Background services test error"));

            app.LogInToTheDashboard("rider@sydenor.test", "Rider123!");
            // Counting the hits before the click lets Skip limit the check to hits recorded after
            // it.
            int before = app.Server.AnalyticsHits.Count;
            app.Execute("click Events");
            app.Execute("wait 2");
            Assert.Contains(app.Server.AnalyticsHits.Skip(before), hit => hit.Contains("EventsDashboardViewBase"));
        }
    }
}
