/*
 * Lays out the desktop login screen without focus navigation: it places the logo and
 * remembered-user list at fixed tops and creates the desktop user list and login box views.
 */
using Sydenor.UI.Login.User;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Login {

    public class LoginScreenDesktopNoNavigation : LoginScreenBase {

        protected override void LayoutChildren() {
            base.LayoutChildren();
            sydenorLogo.Top = 80;
            userList.Top = 192;
        }

        protected override UserListViewBase CreateUserList() {
            return UIRect.Create<UserListViewDesktop>(transform, nameof(userList));
        }

        protected override LoginBoxViewBase CreateLoginBox() {
            return UIRect.Create<LoginBoxViewDesktop>(transform, nameof(loginBox));
        }
    }

}
