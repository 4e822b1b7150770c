/*
 * Apple TV login screen that reuses the desktop screen, swaps in an Apple TV login box and a
 * desktop user list, and moves the logo and user list after the base layout.
 */
using PeldaRia.UI;
using Sydenor.UI.Login.User;

namespace Sydenor.UI.Login
{
    public class LoginScreenAppleTv : LoginScreenDesktop
    {
        /// <summary>
        /// Always reports true for this screen.
        /// </summary>
        public override bool NavigateToHome => true;

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            sydenorLogo.Top = 80;
            userList.Top = 192;
        }

        protected override UserListViewBase CreateUserList()
        {
            return UIRect.Create<UserListViewDesktop>(transform, "userList");
        }

        protected override LoginBoxViewBase CreateLoginBox()
        {
            return UIRect.Create<LoginBoxViewAppleTv>(transform, "loginBox");
        }
    }
}
