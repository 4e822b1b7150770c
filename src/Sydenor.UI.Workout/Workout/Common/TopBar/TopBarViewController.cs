/*
 * Feeds the top bar its user data and actions. In Start it builds a display name from the current
 * user and passes it, with the avatar URL, to TopBarView, then forces an immediate layout. The
 * user button's handler pushes the user profile screen.
 */
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using Sydenor.UI.UserProfile;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class TopBarViewController : ViewController
    {
        private TopBarView view;
        private ScreensController screensController;
        private IUserManager userManager;

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<TopBarView>();
            screensController = FindObjectOfType<ScreensController>();
            userManager = Caliburn.Micro.IoC.Get<IUserManager>();
        }

        protected override void Start()
        {
            base.Start();
            SetUser();
        }

        private void SetUser()
        {
            var user = userManager.GetUser();

            string name;
            // If both names are blank, the trimmed username is used, or an empty string if that is
            // blank too. If only one is blank, the other is used, trimmed. Otherwise both are
            // trimmed and joined by one space. For example, FirstName "  X " with a
            // whitespace-only LastName gives "X".
            if (string.IsNullOrWhiteSpace(user.FirstName) && string.IsNullOrWhiteSpace(user.LastName))
            {
                name = !string.IsNullOrWhiteSpace(user.Username)
                    ? user.Username.Trim()
                    : string.Empty;
            }
            else if (string.IsNullOrWhiteSpace(user.FirstName))
            {
                name = user.LastName.Trim();
            }
            else if (string.IsNullOrWhiteSpace(user.LastName))
            {
                name = user.FirstName.Trim();
            }
            else
            {
                name = user.FirstName.Trim() + " " + user.LastName.Trim();
            }

            view.SetUser(name, user.AvatarUrl);
            view.NeedsLayoutChildren = true;
            // SetUser already flags the view for layout; LayoutChildrenIfNeeded applies that
            // layout now instead of on a later pass.
            view.LayoutChildrenIfNeeded();
        }

        public void Buy()
        {
        }

        public void ShowUserSettingsScreen()
        {
            // CreateScreen is given the base profile screen type and its per-device variants; the
            // resulting screen is pushed onto the stack.
            var screen = UIScreen.CreateScreen<UserProfileScreenBase, UserProfileScreenDesktop, UserProfileScreenMobile, UserProfileScreenAppleTv>();
            screensController.Push(screen);
        }
    }
}
