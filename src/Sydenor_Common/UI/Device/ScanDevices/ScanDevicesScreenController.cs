/*
 * Runs the device-scanning screen by linking a scan-list controller and a selected-device
 * controller and passing events between them and the screen. Both controllers are assigned from
 * outside. The source type goes through SetSourceType to both of them, so it must arrive before
 * the list controller's Start, because the list refuses the type after that. Start sends the
 * list's pending-connection changes to the screen's progress display and the selected-device
 * panel, and sends the panel's show-all request back to the list. The other methods push
 * calibration, debug or trainer-selection screens, or remove the chosen device and close.
 */
using AiUnity.Common.Log;
using AiUnity.NLog.Unity;
using Caliburn.Micro;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device.ClassicTrainers;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.FlashMessage;

namespace Sydenor.UI.Device
{
    public class ScanDevicesScreenController : BaseScreenController
    {
        public ScanListViewController ScanListViewController { get; set; }
        public SelectedDeviceViewController SelectedDeviceViewController { get; set; }

        private DeviceSourceType type;
        private DeviceSetManager deviceSetManager;

        private ScanDevicesScreenBase scanScreen;

        private UIFlashMessage flashMessage;

        private TrainingManager trainingManager;

        protected override void Awake()
        {
            base.Awake();
            
            // Registers this screen under a fixed name with the crash handler; OnClose later asks
            // the device set manager to refresh crash reports.
            SetCrashHandlerScreenName("scan_devices");
            
            deviceSetManager = IoC.Get<DeviceSetManager>();
            trainingManager = IoC.Get<TrainingManager>();
            
            this.AddComponent<DeviceAdapterStatusController>();
        }

        protected override void Start()
        {
            base.Start();
            // Both child controller properties must be set by now, since subscribing to an event
            // on a null property throws.
            scanScreen = this.GetScreen<ScanDevicesScreenBase>();
            ScanListViewController.OnConnectingDeviceChanged += ScanListViewController_OnConnectingDeviceChanged;
            SelectedDeviceViewController.OnDisplayAllSensorsClick += SelectedDeviceViewController_OnDisplayAllSensorsClick;
        }

        public override void OnClose()
        {
            base.OnClose();
            
            deviceSetManager.UpdateCrashReports();
        }

        public void CancelConnectingToDevice()
        {
            scanScreen.ShowConnectingProgress(false);
            ScanListViewController.CancelConnectingToDevice();
        }

        public void SetSourceType(DeviceSourceType value)
        {
            type = value;
            ScanListViewController.SetSourceType(type);
            SelectedDeviceViewController.SetSourceType(type);
        }

        public void NavigateToCalibrationScreen(BaseDevice device)
        {
            var screen = UIRect.Create<CalibrationScreen>();
            screen.Controller.SetDevice(device);
            ScreensController.Push(screen);
        }

        public void NavigateToTrainerSelectionScreen(System.Action finalSuccessAction)
        {
            ScreensHelper.ShowClassicTrainerSelectionScreen(deviceSetManager, ScreensController, finalSuccessAction);
        }

        public void NavigateToDebugScreen(BaseDevice device)
        {
            var screen = UIRect.Create<DebugScreen>();
            screen.Controller.SetDevice(device);
            ScreensController.Push(screen);
        }

        public void TryDisconnectDevice()
        {
            // Looks for a running race training whose online race allows smart trainers only.
            // While one exists, the controllable trainer cannot be removed, so the screen stays
            // open and a warning replaces any warning already shown.
            var raceTraining = trainingManager.GetTraining<RaceTraining>(t => t.OnlineRace.SmartTrainersOnly);
            if (raceTraining != null && type == DeviceSourceType.CyclingControllable)
            {
                if (flashMessage != null) flashMessage.Hide();

                flashMessage = FlashMessageFactory.CreateWarning(I18n.Training.Get("onlineRaceTrainerCanNotBeDisconnectedWarn"));
                flashMessage.Show();

                return;
            }

            // In every other case the panel removes the device and the screen closes.
            SelectedDeviceViewController.RemoveDevice();
            scanScreen.Close();
        }

        private void SelectedDeviceViewController_OnDisplayAllSensorsClick()
        {
            ScanListViewController.ShowAllDevices();
            scanScreen.UpdateNavigation();
        }

        private void ScanListViewController_OnConnectingDeviceChanged(BaseDevice pendingDevice)
        {
            // A non-null device means a connection attempt has started; null means it ended or was
            // cancelled, which hides the progress again.
            scanScreen.ShowConnectingProgress(pendingDevice != null);
            SelectedDeviceViewController.SetPendingConnectionDevice(pendingDevice);
        }
    }
}
