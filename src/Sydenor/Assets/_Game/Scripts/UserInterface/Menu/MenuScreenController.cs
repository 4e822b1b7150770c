/*
 * Carries out the actions behind the dashboard menu. Each Show method creates a screen, pushes it
 * onto ScreensController and bumps the matching analytics counter. Logout and Exit record their
 * counter and send analytics before handing off, because after logout or quit the menu no longer
 * gets a chance to send. Awake registers the crash-handler screen name.
 */
using PeldaRia;
using PeldaRia.Scripts.Utils;
using Sydenor.UI.Device;
using Sydenor.UI.Video;
using Sydenor.UI.Menu.Activity;
using Sydenor.UI.Menu.Settings;
using PeldaRia.UI;

namespace Sydenor.UI.Menu
{
    public class MenuScreenController : MenuScreenControllerBase
    {
        protected override void Awake()
        {
            base.Awake();

            SetCrashHandlerScreenName("dashboard_menu");
        }

        public void ShowSensors()
        {
            // The Lorvavo app build always shows its own device screen. Other builds let the
            // factory choose a paired-devices screen for the selected sport profile.
            var screen = BuildConfig.IsLorvavoApp
                ? UIRect.Create<LorvaVoDeviceScreen>()
                : PairedDevicesScreenFactory.CreateScreen(SelectedSportProfile);
            
            ScreensController.Push(screen);
            
            Analytics.SensorsCount();
        }
        
        public void ShowInrideSettings()
        {
            var screen = SettingsScreenBase.CreateScreen();
            ScreensController.Push(screen);

            Analytics.InRideSettngsCount();
        }
        
        public void ShowVideo()
        {
            var screen = VideoManagerScreenBase.CreateScreen();
            ScreensController.Push(screen);

            Analytics.VideoCount();
        }
        
        public void ShowLastActivities() {
            // The type arguments give the base type and the desktop, mobile and Apple TV variants,
            // and UIScreen.CreateScreen picks one of them.
            var screen = UIScreen.CreateScreen<LastActivitiesScreenBase, LastActivitiesScreenDesktop, LastActivitiesScreenMobile, LastActivitiesScreenAppleTv>();
            ScreensController.Push(screen);

            Analytics.LastActivitesCount();
        }
        
        public void ShowAbout() {
            var screen = UIScreen.CreateScreen<AboutScreenBase, AboutScreenDesktop, AboutScreenMobile, AboutScreenAppleTv>();
            ScreensController.Push(screen);

            Analytics.AboutCount();
        }
        
        public void Logout()
        {
            // The counter is sent straight away, before the UI controller logs out.
            Analytics.LogoutCount();
            Analytics.Send();
            
            // The UIController is looked up among this component's parents rather than held as a
            // field.
            var uiController = GetComponentInParent<UIController>();
            uiController.Logout();
        }
        
        public void Exit()
        {
            Analytics.ExitCount();
            Analytics.Send();
            
            // The application quits with exit code 0 once analytics have been sent.
            ApplicationUtils.Quit(0);
        }
    }
}
