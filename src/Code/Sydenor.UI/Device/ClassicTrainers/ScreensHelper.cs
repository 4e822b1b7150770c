using System;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.DeviceSet;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Device.ClassicTrainers
{
    /// <summary>
    /// Screen flows shared by the device screens.
    /// </summary>
    public static class ScreensHelper
    {
        /// <summary>
        /// Lets the user pick the classic trainer (brand, model, resistance level) and the tire size, stores them
        /// in the bike device set, returns to the current screen and calls <paramref name="finalSuccessAction"/>.
        /// </summary>
        public static void ShowClassicTrainerSelectionScreen(DeviceSetManager deviceSetManager, ScreensController screensController, Action finalSuccessAction)
        {
            var bikeDeviceSet = deviceSetManager.BikeDeviceSet;
            var trainerHelper = new ClassicTrainerHelper
            {
                Brand = bikeDeviceSet?.ClassicTrainer?.Brand,
                Name = bikeDeviceSet?.ClassicTrainer?.Name,
                ResistanceLevel = bikeDeviceSet?.ClassicTrainer?.ResistanceLevel,
                TireSize = bikeDeviceSet?.TireSize,
                TrainerData = bikeDeviceSet?.ClassicTrainer
            };

            var origin = screensController.Top;
            var brandScreen = SelectTrainerBrandScreen.CreateScreen(trainerHelper);
            brandScreen.Controller.CancelAction = brandScreen.Close;
            brandScreen.Controller.OkAction = helper =>
            {
                var featuresScreen = SelectTrainerFeaturesScreen.CreateScreen(helper);
                featuresScreen.Controller.CancelAction = featuresScreen.Close;
                featuresScreen.Controller.OkAction = selected =>
                {
                    if (selected.TrainerData == null || selected.TireSize == null)
                    {
                        return;
                    }

                    SetClassicTrainer(deviceSetManager, selected);
                    screensController.PopTo(origin);
                    finalSuccessAction?.Invoke();
                };
                screensController.Push(featuresScreen);
            };
            screensController.Push(brandScreen);
        }

        // The bike device set stores itself when its trainer or tire size changes
        private static void SetClassicTrainer(DeviceSetManager deviceSetManager, ClassicTrainerHelper selected)
        {
            var bikeDeviceSet = deviceSetManager.BikeDeviceSet;
            if (bikeDeviceSet == null)
            {
                return;
            }

            bikeDeviceSet.ClassicTrainer = selected.TrainerData;
            bikeDeviceSet.TireSize = selected.TireSize;
        }
    }
}
