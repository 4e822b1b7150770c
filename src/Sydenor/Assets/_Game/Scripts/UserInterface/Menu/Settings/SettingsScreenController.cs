/*
 * Lets the settings UI reach its screen: Awake finds the SettingsScreenBase on the same object and
 * sets the crash-handler name. The class also holds the Workout flag and forwards language-dialog
 * requests to the screen.
 */
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Menu.Settings
{
    public class SettingsScreenController : BaseScreenController
    {
        public bool Workout { get; set; }

        private SettingsScreenBase screen;
        
        protected override void Awake()
        {
            base.Awake();
            screen = GetComponent<SettingsScreenBase>();
            SetCrashHandlerScreenName("settings");
        }

        public LanguageChangeTwoButtonDialog ShowLanguageDialog()
        {
            return screen.ShowLanguageDialog();
        }
    }
}
