/*
 * Drives the automatic device scan screen. On start it launches an AutoscanController if the
 * device adapter is on, shows that controller's progress on the AutoscanScreen every frame, and
 * cancels the scan when the screen is closed. When the scan reports completion, or at once if the
 * adapter is off, AutoscanCompleted records what the bike device set now contains. It then either
 * starts training directly or closes the screen and pushes the paired devices screen. The scan
 * controller is disposed along with the component.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.Analytics.GoogleAnalytic;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Autoscan;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.DeviceSet;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Device
{
    public class AutoscanScreenController : BaseScreenController
    {
        private AutoscanScreen screen;
        private AutoscanController scanController;
        private DeviceSetManager deviceSetManager;
        private GoogleAnalytics googleAnalytics;
        /// <summary>
        /// True when the bike device set was already ready for training at the moment the scan
        /// started. It stays false if the adapter was off or no set existed.
        /// </summary>
        private bool powerSourceSetOnStart;

        private readonly AutoSetupAnalytics analytics = new AutoSetupAnalytics();

        /// <summary>
        /// Start training action will be executed after close if set
        /// </summary>
        public Action StartTrainingAction { get; set; }

        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("auto_scan");

            deviceSetManager = IoC.Get<DeviceSetManager>();
            googleAnalytics = IoC.Get<GoogleAnalytics>();

            AddComponent<DeviceAdapterStatusController>();
        }

        protected override void Start()
        {
            base.Start();

            screen = GetComponent<AutoscanScreen>();
            // Closing the screen cancels a running scan. When the adapter was off there is no
            // controller, and the null check turns this into a no-op.
            screen.CloseAction = () =>
            {
                scanController?.Cancel();
            };

            if (deviceSetManager.DeviceAdapter.State == DeviceAdapterState.On)
            {
                // Taken before the scan starts, so AutoscanCompleted can tell a power source found
                // by this scan from a set that was already ready.
                powerSourceSetOnStart = deviceSetManager.BikeDeviceSet?.ReadyForTraining ?? false;
                scanController = new AutoscanController(AutoscanCompleted);
            }
            else
            {
                // With the adapter off no scan runs, so the completion logic runs right away on
                // the current, possibly empty, device set.
                AutoscanCompleted();
            }
        }

        protected void Update()
        {
            if (scanController != null)
            {
                // Progress is read from the controller each frame rather than pushed by it.
                screen.SetProgress(scanController.Progress);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            scanController?.Dispose();
        }

        private void StartTraining()
        {
            // The screen is closed before the training action runs.
            screen.Close();
            // kick off the training
            StartTrainingAction.Invoke();
        }

        private void AutoscanCompleted()
        {
            // all analytic values are sent
            analytics.SourcesCount(deviceSetManager.BikeDeviceSet?.SourceDevices.Count() ?? 0);
            analytics.Power(deviceSetManager.BikeDeviceSet?.PowerSource != null);
            analytics.Cadence(deviceSetManager.BikeDeviceSet?.CadenceSource != null);
            analytics.Resistance(deviceSetManager.BikeDeviceSet?.ResistanceController != null);
            analytics.HeartRate(deviceSetManager.BikeDeviceSet?.HeartRateSource != null);

            // GA

            if (deviceSetManager.BikeDeviceSet?.PowerSource != null && powerSourceSetOnStart == false)
            {
                // Logged only when a power source exists now and the set was not ready for
                // training at start. The first source device of that power source is the one
                // reported.
                googleAnalytics.LogPowerSourceSet(deviceSetManager.BikeDeviceSet.PowerSource.SourceDevices.First());
            }

            // Auto-start needs a power source, a resistance controller and a caller-supplied
            // StartTrainingAction. Otherwise the user is sent to the paired devices screen to
            // finish setup.
            if (deviceSetManager.BikeDeviceSet?.PowerSource != null && deviceSetManager.BikeDeviceSet?.ResistanceController != null && StartTrainingAction != null)
            {
                analytics.AutoStart(AutoSetupAnalytics.AutoStartType.Success);
                StartTraining();
            }
            else
            {
                // In this branch the recorded type is Success whenever a training action was
                // supplied, and Fail only when none was.
                analytics.AutoStart(StartTrainingAction != null ? AutoSetupAnalytics.AutoStartType.Success : AutoSetupAnalytics.AutoStartType.Fail);
                NavigatePairedDevicesScreen();
            }

            // Sent once, after training has been started or navigation triggered.
            analytics.Send();
        }

        public override void OnClose()
        {
            base.OnClose();
            deviceSetManager.UpdateCrashReports();
        }

        private void NavigatePairedDevicesScreen()
        {
            screen.Close();
            // The paired devices screen is built for the active sport profile and pushed after
            // this screen has been closed.
            ScreensController.Push(PairedDevicesScreenFactory.CreateScreen(deviceSetManager.ActiveSportProfile));
        }
    }
}
