/*
 * Every test drives the shared player through AppFixture commands and checks the screen dumps they
 * return. OpenTheRideSettings and ChooseLanguage each wait until a known element is on screen and
 * return that screen, so a test can assert on it or go straight to the next click. The language
 * test switches back to English in a finally block, so later tests in the collection see English
 * labels. The logo test reads the image view's state directly on the player thread, then compares
 * the files in the media cache with the server's placeholder.png.
 */
using System.IO;
using System.Linq;
using Sydenor.UI.Common;
using Xunit;

namespace Sydenor.Tests
{
    // From the dashboard as a user runs them: the ride settings' language dialog and its two buttons, Escape on a screen
    // that closes on it, and the dashboard's career logo loaded by URL from the server's CDN path through the media cache.
    [Collection("app")]
    public class DialogAndImageTests
    {
        readonly AppFixture app;

        public DialogAndImageTests(AppFixture app)
        {
            this.app = app;
            // The shared app is reset to the login screen before each test.
            app.LogOut();
        }

        string OpenTheRideSettings()
        {
            app.Execute("click menuButton");
            app.WaitFor("inRideSettingsButtonView");
            app.Execute("click inRideSettingsButtonView");
            // The returned screen has the settings open with the language dropdown's label, which
            // callers assert on.
            return app.WaitFor("LanguageDropdown/UILabel");
        }

        string ChooseLanguage(string language)
        {
            app.Execute("click LanguageDropdown");
            app.WaitFor(language);
            app.Execute("click " + language);
            // The returned screen is the one on which the confirmation dialog's MainButton first
            // showed.
            return app.WaitFor("LanguageChangeTwoButtonDialog/MainButton");
        }

        [Fact]
        public void TheLanguageDialogClosesWithNoKeepingTheLanguageAndWithOkChangingIt()
        {
            app.LogInToTheDashboard("rider@sydenor.test", "Rider123!");
            OpenTheRideSettings();
            try
            {
                string dialog = ChooseLanguage("Deutsch");
                Assert.Contains("LanguageChangeTwoButtonDialog/dialogTitleLabel: Text \"Change the language to Deutsch?\"", dialog);
                Assert.Contains("LanguageChangeTwoButtonDialog/RightButton/UILabel: Text \"No\"", dialog);

                app.Execute("click No");
                // Read right after the click, with no frames waited for.
                string kept = app.Screen();
                Assert.DoesNotContain("LanguageChangeTwoButtonDialog", kept);
                Assert.Contains("LanguageDropdown/UILabel: Text \"English\"", kept);

                ChooseLanguage("Deutsch");
                app.Execute("click OK");
                string dashboard = app.WaitFor("DashboardScreenDesktop");
                Assert.DoesNotContain("LanguageChangeTwoButtonDialog", dashboard);
                Assert.DoesNotContain("SettingsScreenDesktop", dashboard);
                // Opening the settings again shows which language the dropdown now holds.
                Assert.Contains("LanguageDropdown/UILabel: Text \"Deutsch\"", OpenTheRideSettings());
            }
            finally
            {
                // The language is read on the player thread. The dialog is confirmed with
                // MainButton, and the settings are opened first only when the dropdown is not
                // already on screen.
                if (app.OnPlayer(p => I18n.Instance.Lang) != "en")
                {
                    if (!app.Screen().Contains("LanguageDropdown")) OpenTheRideSettings();
                    ChooseLanguage("English");
                    app.Execute("click MainButton");
                }
            }
            // After any reset to English, the dashboard must show its English label again.
            Assert.Contains("WorkoutButton/UILabel: Text \"Workouts\"", app.WaitFor("WorkoutButton/UILabel: Text \"Workouts\""));
        }

        [Fact]
        public void EscapeClosesTheRideSettings()
        {
            app.LogInToTheDashboard("rider@sydenor.test", "Rider123!");
            Assert.Contains("SettingsScreenDesktop", OpenTheRideSettings());

            app.Execute("key Escape");

            // Taken directly after the key command, with no wait.
            string screen = app.Screen();
            Assert.DoesNotContain("SettingsScreenDesktop", screen);
            Assert.Contains("MenuScreen/content/topRow/inRideSettings/Label: Text \"Ride settings\"", screen);
        }

        [Fact]
        public void TheDashboardShowsTheCareerLogoFromTheCdn()
        {
            app.LogInToTheDashboard("rider@sydenor.test", "Rider123!");

            var logo = app.OnPlayer(p =>
            {
                UICachedImageView view = null;
                // This polls for up to ten seconds in 0.2 s steps. The view is looked up again on
                // each step because it may not exist yet, and a missing view counts as not loaded.
                for (float waited = 0f; waited < 10f && !(view?.IsLoaded ?? false); waited += 0.2f)
                {
                    p.Run(0.2f);
                    view = UnityEngine.Object.FindObjectsOfType<UICachedImageView>().SingleOrDefault(v => v.name == "careerLogo");
                }
                // Only plain values leave the player thread in this anonymous object; a missing
                // view gives a null Url and false for the three flags.
                return new { view?.Url, Loaded = view?.IsLoaded ?? false, HasSprite = view?.Sprite != null, Shown = view != null && !view.Hidden && view.Color.a > 0f };
            });

            Assert.StartsWith(app.Server.Url + "cdn/", logo.Url);
            Assert.True(logo.Loaded && logo.HasSprite && logo.Shown);
            byte[] placeholder = File.ReadAllBytes(Path.Combine(app.Server.DataDir, "placeholder.png"));
            // These are the files in any folder whose name ends with "mediacache" under the shared
            // data root; one must match placeholder.png byte for byte.
            var cached = Directory.GetFiles(app.DataRoot, "*", SearchOption.AllDirectories).Where(f => Path.GetDirectoryName(f).EndsWith("mediacache"));
            Assert.Contains(cached, f => File.ReadAllBytes(f).SequenceEqual(placeholder));
        }
    }
}
