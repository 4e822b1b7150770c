/*
 * Drives the paired-devices screen. It keeps one source view per device source type, registered
 * through AddView, and refreshes each registered view about twice a second from the device that
 * DeviceSetManager holds for that type. A view's change button calls ChangeButtonAction, which
 * records an analytics click and opens a scan screen; the speed-to-power source goes through a
 * classic trainer check first. Trainer and tire data are refreshed only when the screen appears.
 * On close, it logs a power source newly set during the visit, sends the collected analytics and
 * updates crash reports.
 */
using Caliburn.Micro;
using PeldaRia.Utils.Clocks;
using PeldaRia.UI.FlashMessage;
using Sydenor.Backend;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.Analytics.GoogleAnalytic;
using Sydenor.Backend.User;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device.ClassicTrainers;
using Sydenor.UI.Device.TireSize;
using Sydenor.UI.Factories;
using PeldaRia.Utils.Units;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.UI.Device
{
    public class PairedDevicesScreenController : BaseScreenController
    {
        /// <summary>
        /// One view per source type. Dictionary.Add throws on a repeated type, and Update and
        /// UpdateTrainer skip types with no view.
        /// </summary>
        private readonly Dictionary<DeviceSourceType, DeviceSourceViewBase> deviceSourceViews = new Dictionary<DeviceSourceType, DeviceSourceViewBase>();
        private DeviceSetManager deviceSetManager;
        private GoogleAnalytics googleAnalytics;
        private readonly DevicesScreenAnalytics analytics = new DevicesScreenAnalytics();
        private UnitSystem userUnitSystem;
        private TimeSpan updateTimestamp;
        private PeldaRia.UI.FlashMessage.UIFlashMessage flashMessage;
        /// <summary>
        /// Whether the bike device set was ready for training when the screen was created; a
        /// missing set counts as false. OnClose uses it to log a power source only when it became
        /// set during this visit.
        /// </summary>
        private bool powerSourceSetOnStart;

        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("paired_devices");
            deviceSetManager = IoC.Get<DeviceSetManager>();
            googleAnalytics = IoC.Get<GoogleAnalytics>();
            UserData user = IoC.Get<IUserManager>().GetUser();
            userUnitSystem = user.UnitSystem;
            powerSourceSetOnStart = deviceSetManager.BikeDeviceSet?.ReadyForTraining ?? false;
            this.AddComponent<DeviceAdapterStatusController>();
        }

        public override void OnAppear(bool pushed)
        {
            base.OnAppear(pushed);
            // Trainer and tire size are refreshed only here, so coming back from a pushed trainer
            // or scan screen shows the new values; the periodic Update does not touch them.
            UpdateTrainer();
        }

        protected void Update()
        {
            // Throttle: all nine types are refreshed together, and only after more than 0.5
            // seconds since the previous refresh.
            if (Clock.SecondsSince(updateTimestamp) > 0.5)
            {
                Update(DeviceSourceType.CyclingCadence);
                Update(DeviceSourceType.CyclingPower);
                Update(DeviceSourceType.CyclingSpeedToPower);
                Update(DeviceSourceType.CyclingControllable);
                Update(DeviceSourceType.HeartRate);
                Update(DeviceSourceType.RunningCadence);
                Update(DeviceSourceType.RunningPower);
                Update(DeviceSourceType.RunningSpeed);
                Update(DeviceSourceType.RunningControllable);
                updateTimestamp = Clock.Now;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (flashMessage != null)
            {
                flashMessage.Hide();
            }
        }

        public void AddView(DeviceSourceType type, DeviceSourceViewBase view)
        {
            // Each type may be registered once; a second call with the same type throws
            // ArgumentException.
            deviceSourceViews.Add(type, view);
        }

        public void ChangeButtonAction(DeviceSourceType type)
        {
            // Source types not listed here do nothing when their button is pressed.
            switch (type)
            {
                case DeviceSourceType.CyclingPower:
                    analytics.PowerSourceClick();
                    ShowScanScreen(type);
                    break;
                case DeviceSourceType.CyclingCadence:
                    analytics.CadenceSourceClick();
                    ShowScanScreen(type);
                    break;
                // Speed-to-power opens no scan screen directly; ShowClassicTrainerSelectionScreen
                // first checks for a power device and for a chosen trainer.
                case DeviceSourceType.CyclingSpeedToPower:
                    analytics.SpeedSourceClick();
                    ShowClassicTrainerSelectionScreen();
                    break;
                case DeviceSourceType.HeartRate:
                    analytics.HeartRateSourceClick();
                    ShowScanScreen(type);
                    break;
                case DeviceSourceType.CyclingControllable:
                case DeviceSourceType.RunningControllable:
                    analytics.ControllableSourceClick();
                    ShowScanScreen(type);
                    break;
                case DeviceSourceType.RunningCadence:
                    analytics.CadenceSourceClick();
                    ShowScanScreen(type);
                    break;
                case DeviceSourceType.RunningPower:
                    analytics.PowerSourceClick();
                    ShowScanScreen(type);
                    break;
                case DeviceSourceType.RunningSpeed:
                    analytics.SpeedSourceClick();
                    ShowScanScreen(type);
                    break;
            }
        }

        public override void OnClose()
        {
            base.OnClose();
            // Logging happens only if no power source was ready at start and one exists now; the
            // first of its source devices is reported.
            if (!powerSourceSetOnStart)
            {
                var bikeSlot = deviceSetManager.BikeDeviceSet?.PowerSource;
                if (bikeSlot != null)
                {
                    googleAnalytics.LogPowerSourceSet(bikeSlot.SourceDevices.First());
                }
            }
            // The collected screen analytics are sent and crash reports updated on every close,
            // whether or not a power source was logged.
            analytics.Send();
            deviceSetManager.UpdateCrashReports();
        }

        private void Update(DeviceSourceType type)
        {
            if (!deviceSourceViews.ContainsKey(type))
                return;

            var attribute = type.RequiredAttribute();
            var view = deviceSourceViews[type];
            var device = deviceSetManager.GetDevice(type);
            // With no device for the type, the view is cleared. A missing power device also
            // removes the warning, which ShowClassicTrainerSelectionScreen shows only while a
            // power device exists.
            if (device == null)
            {
                if (type == DeviceSourceType.CyclingPower)
                {
                    DismissFlashMessage();
                }
                view.Clear();
                return;
            }

            UpdateBaseDeviceCommonInfo(view, device);

            // Only sample sources show a reading. A null sample blanks value and units, an invalid
            // sample shows "N/A" with the unit, and a valid sample is formatted in the user's unit
            // system. Other devices keep the value shown before.
            if (device is ISampleSource source)
            {
                var sample = source.CurrentValue(attribute);
                if (sample == null)
                {
                    view.SetValueUnits(null, null);
                }
                else if (!TrainingSampleValidator.IsValid(sample))
                {
                    view.SetValueUnits("N/A", attribute.ToUiAttribute().FormatAttributeUnit(userUnitSystem));
                }
                else
                {
                    view.SetValueUnits(attribute.ToUiAttribute().FormatAttributeParts(sample.Value, userUnitSystem));
                }
            }
        }

        private void ShowScanScreen(DeviceSourceType type)
        {
            var screen = ScanDevicesScreenBase.CreateScreen(type);
            ScreensController.Push(screen);
        }

        private void ShowClassicTrainerSelectionScreen()
        {
            // Order matters: a power device blocks the trainer flow with a warning; an existing
            // speed-to-power device goes straight to its scan screen; otherwise the trainer is
            // chosen first, and its callback then opens the scan screen.
            if (deviceSetManager.GetDevice(DeviceSourceType.CyclingPower) != null)
            {
                ShowFlashMessage();
            }
            else if (deviceSetManager.GetDevice(DeviceSourceType.CyclingSpeedToPower) != null)
            {
                ShowScanScreen(DeviceSourceType.CyclingSpeedToPower);
            }
            else
            {
                ScreensHelper.ShowClassicTrainerSelectionScreen(deviceSetManager, ScreensController, () =>
                {
                    ShowScanScreen(DeviceSourceType.CyclingSpeedToPower);
                });
            }
        }

        private static void UpdateBaseDeviceCommonInfo(DeviceSourceViewBase view, AbstractDevice device)
        {
            view.SetName(device.Name);
            view.SetConnectionStatus(device.ConnectionStatus);
            view.SetSignalStrength(device.SignalStrength);
            // Once a device is present, the button reads as a change action.
            view.SetConnectButton(I18n.Settings.Get("devicesChangeButton"));
        }

        private void UpdateTrainer()
        {
            if (!deviceSourceViews.ContainsKey(DeviceSourceType.CyclingSpeedToPower))
                return;

            var type = DeviceSourceType.CyclingSpeedToPower;
            var view = deviceSourceViews[type];
            var device = deviceSetManager.GetDevice(type);
            // A missing device, or one that is not a SpeedToPowerDevice, passes a null trainer. A
            // missing bike set passes a null tire size.
            view.SetTrainerData((device as SpeedToPowerDevice)?.ClassicTrainer, deviceSetManager.BikeDeviceSet?.TireSize);
        }

        private void ShowFlashMessage()
        {
            // The field guards against stacking warnings; no new one appears until
            // DismissFlashMessage clears it.
            if (flashMessage != null)
            {
                return;
            }

            flashMessage = FlashMessageFactory.CreateWarning(I18n.Settings.Get("deviceChangeSpeedDeviceFailPowerDeviceConnectedMessage"), FlashMessageLocation.Bottom, 6.0f);
            flashMessage.Show();
        }

        private void DismissFlashMessage()
        {
            if (flashMessage != null)
            {
                flashMessage.Hide();
                // Clearing the field lets a later ShowFlashMessage create a new warning.
                flashMessage = null;
            }
        }
    }
}
