/*
 * Polls the network, device and user managers every half second and passes the results to the
 * SensorsView on the same object, in this order: network status, trainer readiness, then power,
 * cadence and heart rate. Polling runs only while the component is enabled. Start adds one
 * immediate update and a forced layout, so the strip is filled before the first tick. The view's
 * invisible button calls GoToSensorsScreen to open the paired devices screen.
 */
using System;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.User;
using Sydenor.UI.Device;
using Sydenor.UI.Device.Extensions;
using PeldaRia.UI;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class SensorsViewController : ViewController
    {
        private static readonly TimeSpan UpdateInterval = TimeSpan.FromSeconds(0.5f);

        private DeviceSetManager deviceSetManager;
        private IUserManager userManager;
        private INetworkCheckingManager networkCheckingManager;
        private ScreensController screensController;

        private SensorsView view;

        protected override void Awake()
        {
            base.Awake();

            // Services come from the IoC container and the screen controller from the scene. The
            // view is found on the same GameObject because SensorsView adds this component to
            // itself.
            screensController = FindObjectOfType<ScreensController>();
            deviceSetManager = Caliburn.Micro.IoC.Get<DeviceSetManager>();
            userManager = Caliburn.Micro.IoC.Get<IUserManager>();
            networkCheckingManager = Caliburn.Micro.IoC.Get<INetworkCheckingManager>();
            view = GetComponent<SensorsView>();
        }

        private void OnEnable()
        {
            var interval = (float) UpdateInterval.TotalSeconds;
            // The first repeating call comes one interval after enabling, not immediately; Start
            // covers that gap.
            InvokeRepeating(nameof(UpdateValues), interval, interval);
        }

        protected override void Start()
        {
            base.Start();
            UpdateValues();
            view.NeedsLayoutChildren = true;
            view.LayoutChildrenIfNeeded();
        }
        
        private void OnDisable()
        {
            CancelInvoke(nameof(UpdateValues));
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            CancelInvoke(nameof(UpdateValues));
        }

        private void UpdateValues()
        {
            view.UpdateNetworkConnection(networkCheckingManager.CurrentStatus.IsNetworkConnected);
            view.UpdateTrainerReady(deviceSetManager.BikeDeviceSet.ReadyForTraining);
            UpdateAttributeValue(UiSydenorAttribute.Power);
            UpdateAttributeValue(UiSydenorAttribute.Cadence);
            UpdateAttributeValue(UiSydenorAttribute.HeartRate);
        }

        private void UpdateAttributeValue(UiSydenorAttribute attribute)
        {
            bool connected;
            // GetCurrentValue returns the reading and sets the out flag to say whether a device
            // for the attribute is connected. A connected device can still give NaN, which the
            // view shows as connected without a value.
            var value = deviceSetManager.GetCurrentValue(attribute, userManager.GetUser(), out connected);
            view.UpdateSensorIcon(attribute, connected, value);
        }

        public void GoToSensorsScreen()
        {
            // The paired devices screen is built for the user's selected sport profile and pushed
            // onto the screen stack.
            var screen = PairedDevicesScreenFactory.CreateScreen(userManager.GetSettings().SelectedSportProfile);
            screensController.Push(screen);
        }
    }
}
