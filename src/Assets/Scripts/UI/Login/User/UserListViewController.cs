/*
 * Bridges the user list view to the login manager, which it resolves from IoC in Awake. It loads
 * remembered users into the UserListViewBase on the same object and forwards removals.
 */
using Caliburn.Micro;

using System.Collections.Generic;

using Sydenor.Backend.Login;
using Sydenor.Backend.User;

using PeldaRia.UI.Controller;

namespace Sydenor.UI.Login.User
{
    public class UserListViewController : ViewController
    {
        private ILoginManager loginManager;
        private UserListViewBase view;

        /// <summary>
        /// The getter returns the constant -1.
        /// </summary>
        public int LastLoggedUserId
        {
            get
            {
                return -1;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            loginManager = IoC.Get<ILoginManager>();
        }

        public void LoadData()
        {
            // The view is looked up here rather than in Awake, so LoadData needs a
            // UserListViewBase on the same GameObject.
            view = GetComponent<UserListViewBase>();

            IReadOnlyList<UserData> users = loginManager.GetRememberedUsers();
            view.SetUsers(users);
        }

        public void RemoveRememberMe(int userId)
        {
            loginManager.RemoveRememberMe(userId);
        }
    }
}
