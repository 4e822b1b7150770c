/*
 * Decodes the four-byte cycling power feature value into a flag set and exposes each support bit
 * and the distribute system field as properties derived from it.
 */
using System;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;

namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    // Reference: https://www.bluetooth.com/specifications/gatt/viewer?attributeXmlFile=org.bluetooth.characteristic.cycling_power_feature.xml

    public class FeatureValue : SuccessOnlyCharacteristicValue
    {
        public FeatureFlags Flags { get; }

        public bool SupportsSpeed => Flags.HasFlag(FeatureFlags.WheelRevolutionDataSupported);

        public bool SupportsCadence => Flags.HasFlag(FeatureFlags.CrankRevolutionDataSupported);

        public bool SupportsPedalBalance => Flags.HasFlag(FeatureFlags.PedalPowerBalanceSupported);

        public bool SupportsCrankLength => Flags.HasFlag(FeatureFlags.CrankLengthAdjustmentSupported);

        /// <summary>
        /// Takes bits 20 and 21 and shifts them down, so flags of 0x00200000 give 2.
        /// </summary>
        public DistributeSystemSupport DistributeSystemSupport => (DistributeSystemSupport)(((int)Flags & 0x300000) >> 20);

        public FeatureValue(byte[] data) : base(BleApi.Characteristics.CyclingPowerFeature, data)
        {
            // Null data or any length other than four throws, so two-byte replies must be padded
            // before they reach here.
            if (data?.Length != 4)
            {
                throw new ArgumentException($"Invalid data for {Id.ToLogString()}: {data?.ToHexString()}.", nameof(data));
            }

            Flags = (FeatureFlags)BitConvertHelper.ToUInt32(data, 0);
        }
    }
}
