/*
 * Lays out the login screen for portrait phones. Initialize tightens the social button insets and
 * the user list height. LayoutChildren then pins the version label, language dropdown, logo and
 * user list, and centers the login box using mobile views.
 */
using Sydenor.UI.Login.User;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Login {

    public class LoginScreenMobile : LoginScreenBase {

        public override ScreenOrientation Orientation => ScreenOrientation.Portrait;

        protected override void Initialize() {
            base.Initialize();

            socialsRightInset = 20;
            socialsBottomInset = 20;

            userList.Height = 80;
            socialsLabel.Alignment = TextAnchor.MiddleLeft;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            versionLabel.Layout(1, 0, 1, 0, 0, 10, 10, 0);
            languageDropdown.Position = new Vector2(10, 10);
            sydenorLogo.Top = 32;
            userList.Top = 96;
            loginBox.Top = 208;
            // The box is 40 narrower than the screen and centered, which leaves 20 on each side.
            // For example, a Width of 400 gives a 360-wide box centered at 200, matching
            // socialsLabel.Left of 20.
            loginBox.Width = Width - 40;
            loginBox.CenterX = Width / 2;
            socialsLabel.Left = 20;
        }

        protected override UserListViewBase CreateUserList() {
            return UIRect.Create<UserListViewMobile>(transform, nameof(userList));
        }

        protected override LoginBoxViewBase CreateLoginBox() {
            return UIRect.Create<LoginBoxViewMobile>(transform, nameof(loginBox));
        }
    }

}
