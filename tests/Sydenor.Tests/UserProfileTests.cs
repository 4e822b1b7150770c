/*
 * Drives the user's profile and model setup on a freshly made account and checks both the screen
 * and the user record kept by the test server. The constructor logs out, creates a uniquely named
 * user and logs in, so each test starts from the new-account values the first test asserts: weight
 * 75 and FTP 200. OpenProfile and CloseToTheDashboard bracket every edit. Values are typed into
 * fields, the screens are closed back to the dashboard, and only then is the server's Profile
 * dictionary read. The model test also reads non-public state of the rider model view by
 * reflection on the player.
 */
using System;
using System.Reflection;
using Sydenor.UI;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Dashboard.VirtualPartners;
using Xunit;

namespace Sydenor.Tests
{
    // The user's own screens from the dashboard's user tile: the profile (weight, height, FTP, career, challenges) and the
    // model setup, on a new account each.
    [Collection("app")]
    public class UserProfileTests
    {
        /// <summary>
        /// Path prefix of the profile's info view in screen dumps. Assertions append a field name
        /// and its shown value to it.
        /// </summary>
        const string Info = "Canvas/Screens/UserProfileScreenDesktop/UserInfoViewDesktop/";

        readonly AppFixture app;
        readonly Server.User user;

        public UserProfileTests(AppFixture app)
        {
            this.app = app;
            app.LogOut();
            // A 10-character hex slice of a new GUID keeps the e-mail and user name unique between
            // tests and runs, so the new-account defaults always hold.
            string name = "p" + Guid.NewGuid().ToString("N").Substring(0, 10);
            user = app.Server.Store.AddUser(name + "@sydenor.test", "Secret123!", name);
            app.LogInToTheDashboard(user.Email, "Secret123!");
        }

        string OpenProfile()
        {
            app.Execute("click UserView");
            // Waiting for the weight field confirms the profile is open. The returned dump is what
            // the assertions search.
            return app.WaitFor("WeightInput");
        }

        void CloseToTheDashboard()
        {
            while (!app.Screen().Contains("DashboardScreenDesktop/UserView")) app.Execute("click CloseButton");
            // The loop above presses Close until the dashboard's user tile shows, however many
            // screens are stacked. Waiting for text that never appears then serves as a fixed
            // one-second pause.
            app.WaitFor("never", 1f); // the profile update is sent in the background
        }

        [Fact]
        public void TheUserTileOpensTheProfileWhoseNewWeightAndFtpAreSavedOnTheServer()
        {
            string profile = OpenProfile();
            Assert.Contains(Info + "WeightLabel: Text \"Weight (kg)\"", profile);
            Assert.Contains(Info + "WeightInput: InputField \"75\"", profile);
            Assert.Contains(Info + "FtpInput: InputField \"200\"", profile);
            Assert.Contains("UserProfileScreenDesktop/CareerLevelLabel: Text \"Rookie\"", profile);
            Assert.Contains("UserCompletedChallengesView/UILabel: Text \"No completed challenges yet.\"", profile);

            app.Execute("type WeightInput 71.5");
            app.Execute("type FtpInput 250");
            CloseToTheDashboard();

            // The server holds the typed values with their types: 71.5 as a double and 250 as an
            // int. Reopening the profile shows the same values.
            Assert.Equal(71.5, (double)user.Profile["weight"]);
            Assert.Equal(250, (int)user.Profile["ftp"]);
            profile = OpenProfile();
            Assert.Contains(Info + "WeightInput: InputField \"71.5\"", profile);
            Assert.Contains(Info + "FtpInput: InputField \"250\"", profile);
            CloseToTheDashboard();
        }

        [Fact]
        public void AnEmptyOrOutOfRangeWeightShowsTheValidatorsTextAndIsNotSaved()
        {
            OpenProfile();

            // Typing with no value empties the field. Both the empty field and 151, one above the
            // upper bound, show the same range message.
            app.Execute("type WeightInput");
            Assert.Contains(Info + "WeightInput/ErrorLabel: Text \"Enter a weight between 20 and 150.\"", app.Screen());
            app.Execute("type WeightInput 151");
            Assert.Contains(Info + "WeightInput/ErrorLabel: Text \"Enter a weight between 20 and 150.\"", app.Screen());
            app.Execute("type FtpInput 260");
            CloseToTheDashboard();

            // The weight stays at the default 75 while the valid FTP of 260, typed in the same
            // visit, is saved. An invalid field therefore does not block the others.
            Assert.Equal(75, (double)user.Profile["weight"]);
            Assert.Equal(260, (int)user.Profile["ftp"]);
        }

        // The tile's 3D model has no text: its state is read from the model view the tile's controller sets.
        [Fact]
        public void ModelSetupSavesTheGenderSkinJerseyAndBikeAndTheVirtualPartnersTileShowsThem()
        {
            OpenProfile();
            app.Execute("click editModelButton");
            string setup = app.WaitFor("Sydenor Blue");
            Assert.Contains("JerseyListViewItem/JerseyButton/UILabel: Text \"Sydenor Yellow\"", setup);
            Assert.DoesNotContain("Mountain Polka", setup); // a locked jersey

            app.Execute("click UIGenderPickerItem"); // opens the gender palette: male, female
            // The #2 suffix picks the second item of the opened palette, which the comment above
            // lists as female.
            app.Execute("click UIView/UIGenderPickerItem#2");
            app.Execute("click UIColorPicker/UIColorPickerItem"); // the first colour picker, the jersey's
            // The #5 suffix picks the fifth colour. The asserts below expect index 4 of the colour
            // lists, the zero-based fifth.
            app.Execute("click UIView/UIColorPickerItem#5");
            app.Execute("click UIColorPicker/UIColorPickerItem#2"); // the second, the skin's
            app.Execute("click UIView/UIColorPickerItem#5");
            app.Execute("click Sydenor Blue");
            app.Execute("click Time trial bike");
            CloseToTheDashboard();

            Assert.Equal("female", (string)user.Profile["sex"]);
            Assert.Equal(Colors.SkinHexColors[4], (string)user.Profile["skincolor"]);
            Assert.Equal(Utils.ColorUtils.ToHexRGB(Colors.RiderColors[4]), (string)user.Profile["jersey_color"]);
            // Picking the Sydenor Blue jersey saves jersey id 3.
            Assert.Equal(3, (int)user.Profile["jersey_id"]);
            var (model, skin) = app.OnPlayer(p =>
            {
                var view = UnityEngine.Object.FindObjectOfType<VirtualPartnersRiderModelView>();
                // The Model property and the skinColor field are non-public members of
                // BaseModelView. Reflection reads them from the tile's view inside OnPlayer.
                var modelRoot = (UnityEngine.Transform)typeof(BaseModelView).GetProperty("Model", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
                return (modelRoot.name, (UnityEngine.Color)typeof(BaseModelView).GetField("skinColor", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view));
            });
            // The model object's name combines the gender, the jersey id and the bike kind.
            Assert.Equal("Female jersey 3 TimeTrial", model);
            Assert.Equal(Colors.SkinHexColors[4], Utils.ColorUtils.ToHexRGB(skin));
        }
    }
}
