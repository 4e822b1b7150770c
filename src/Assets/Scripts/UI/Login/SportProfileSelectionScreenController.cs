/*
 * Handles the actions of the sport selection screen. It saves the chosen profile through the
 * IoC-resolved user manager and asks the UIController above it in the hierarchy to show the
 * dashboard or log out.
 */
using Caliburn.Micro;

using PeldaRia.UI.Controller;

using Sydenor.Backend.Storage;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;


namespace Sydenor.UI.Login
{
    public class SportProfileSelectionScreenController : ScreenController
    {
        private IUserManager userManager;

        protected override void Awake()
        {
            base.Awake();
            userManager = IoC.Get<IUserManager>();
        }

        public void SelectSportProfile(SportProfile profile)
        {
            // Saving goes through a callback that sets only SelectedSportProfile on the settings
            // data.
            userManager.Save((UserSettingsData s) =>
            {
                s.SelectedSportProfile = profile;
            });
        }

        public void ShowDashboard()
        {
            // Requires a UIController on this object or a parent; without one GetComponentInParent
            // returns null and the call throws.
            GetComponentInParent<UIController>().ShowDashboard();
        }

        public void BackToLogin()
        {
            // Closing the sport selection logs the user out instead of navigating back.
            GetComponentInParent<UIController>().Logout();
        }
    }
}
