/*
 * Serializable snapshot of a bike device set: device data for each slot, the classic trainer, tire
 * size and bike type. From builds it from a live BikeDeviceSet, leaving a slot null when it is
 * empty. DefaultTireSize is a shared static value kept outside the instance data.
 */
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device.TireSize;

using System;

namespace Sydenor.Backend.DeviceSet {
    [Serializable]
    public class BikeDeviceSetData : SourceDeviceData {
        public BikeDeviceSetData() {
            // Set in the constructor so an object created by a deserializer starts with the bike
            // type even when the field is missing.
            Type = SourceDeviceType.BikeDeviceSet;
        }

        public SourceDeviceData PowerSource;
        public SourceDeviceData HeartRateSource;
        public SourceDeviceData CadenceSource;
        public SourceDeviceData ResistanceControllerSource;
        public Sydenor.Backend.Device.Trainers.TrainerData ClassicTrainer;
        public BikeType BikeType;

        public TireSizeData TireSize;

        [NonSerialized]
        public static TireSize DefaultTireSize = new TireSize("700 x 23C", 2096);

        /// <summary>
        /// Slot data comes from each device's own ToData, and ResistanceControllerSource is taken
        /// from the wrapper rather than the underlying device.
        /// </summary>
        public static BikeDeviceSetData From(BikeDeviceSet source) {
            return new BikeDeviceSetData {
                Devices = source.SourceDevicesData()
                ,
                Type = source.Type
                ,
                PowerSource = source.PowerSource?.ToData()
                ,
                HeartRateSource = source.HeartRateSource?.ToData()
                ,
                CadenceSource = source.CadenceSource?.ToData()
                ,
                ResistanceControllerSource = source.ResistanceController?.ToData()
                ,
                ClassicTrainer = source.ClassicTrainer
                ,
                TireSize = TireSizeData.From(source.TireSize)
                ,
                BikeType = source.BikeType
            };
        }
    }
}
