/*
 * Applies the bike type chosen on the bike selection screen and then closes it. Awake looks up the
 * device set manager and the screen view on the same object, and SelectBikeType needs both.
 */
using Caliburn.Micro;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Dashboard.BikeSelection
{
    public class BikeSelectionScreenController : BaseScreenController
    {
        private DeviceSetManager deviceSetManager;
        private BikeSelectionScreenBase view;

        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("bike_selection");
            deviceSetManager = IoC.Get<DeviceSetManager>();
            view = GetComponent<BikeSelectionScreenBase>();
        }

        public void SelectBikeType(BikeType bikeType)
        {
            var bikeDeviceSet = deviceSetManager.BikeDeviceSet;
            // Without a bike device set, the choice is only logged and the screen still closes.
            if (bikeDeviceSet != null)
            {
                bikeDeviceSet.BikeType = bikeType;
                DeviceEnvironment.GetInstance().BikeWeight = bikeType.BikeWeight();
            }

            log.Info($"Bike type selected: {bikeType}");
            view.Close();
        }
    }
}
