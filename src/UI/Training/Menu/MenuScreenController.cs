/*
 * Controller for the in-ride menu. It holds actions set by the caller, enables or disables menu
 * buttons, and pushes the sensor or settings screens. Awake caches the MenuScreen on the same
 * object and the device environment from the IoC container, so the other methods depend on Awake
 * having run.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Device;
using Sydenor.UI.Device;
using Sydenor.UI.Menu;
using Sydenor.UI.Menu.Settings;
using PeldaRia;
using PeldaRia.UI;

namespace Sydenor.UI.Training.Menu
{
    public class MenuScreenController: MenuScreenControllerBase
    {
        private MenuScreen screen;
        private IDeviceEnvironment deviceEnvironment;

        public Action EndRideAction { get; set; }

        public Action MapAction { get; set; }

        public Action VideoAction { get; set; }

        public Action StatisticsAction { get; set; }

        public Action FindRiderAction { get; set; }

        public Action LapAction { get; set; }

        public bool Race { get; set; } = false;
        public bool Workout { get; set; } = false;

        protected override void Awake()
        {
            base.Awake();

            SetCrashHandlerScreenName("training_menu");

            screen = GetComponent<MenuScreen>();
            deviceEnvironment = IoC.Get<IDeviceEnvironment>();
        }

        public void SetDisabledButtons(bool endRideDisabled = false, bool lapDisabled = false, bool statisticsDisabled = false)
        {
            screen.EndRide.Button.ButtonComponent.interactable = !endRideDisabled;
            screen.Statistics.Button.ButtonComponent.interactable = !statisticsDisabled;

            // Only the mobile screen has a lap button, and it may already have been removed, in
            // which case the check skips it.
            if (screen is MenuScreenMobile screenMobile)
            {
                if (screenMobile.LapButton == null) return;
                screenMobile.LapButton.Button.ButtonComponent.interactable = !lapDisabled;
            }
        }

        public void ShowSensorSettings()
        {
            // Lorvavo builds get their own device screen; other builds pick the paired-device
            // screen for the current sport profile.
            var controller = BuildConfig.IsLorvavoApp ? UIRect.Create<LorvaVoDeviceScreen>() : PairedDevicesScreenFactory.CreateScreen(deviceEnvironment.SportProfile);
            ScreensController.Push(controller);
        }

        public void ShowSettings()
        {
            var controller = SettingsScreenBase.CreateScreen();
            controller.HideLanguage();

            // Races and workouts both hide reality-level settings, and workouts also switch to
            // workout-specific settings.
            if (Race)
            {
                controller.HideRealityLevelSettings();
            }

            if (Workout)
            {
                controller.SetWorkoutSpecificSettings();
                controller.HideRealityLevelSettings();
            }

            ScreensController.Push(controller);
        }
    }
}
