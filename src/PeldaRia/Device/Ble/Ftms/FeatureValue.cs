/*
 * Decodes the eight-byte fitness machine feature characteristic into two 32-bit flag sets: machine
 * features from bytes 0 to 3, and target settings from bytes 4 to 7. It exposes single capability
 * checks over these sets. Any length other than eight throws, which is why seven-byte replies must
 * be padded first.
 */
using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    public class FeatureValue : SuccessOnlyCharacteristicValue
    {
        public readonly TargetSettingsFlags SupportedTargetSettings;
        public readonly FeatureFlags SupportedFeatures;

        public FeatureValue(byte[] data)
            : base(BleApi.Characteristics.FitnessMachineFeature, data)
        {
            if (data == null || data.Length != 8)
            {
                throw new ArgumentException($"Invalid data for {Id.ToLogString()} {data?.ToHexString()}.", nameof(data));
            }
            SupportedFeatures = (FeatureFlags) BitConvertHelper.ToUInt32(data, index: 0);
            SupportedTargetSettings = (TargetSettingsFlags) BitConvertHelper.ToUInt32(data, index: 4);
        }

        /// <summary>
        /// Cadence, heart rate and power come from the feature word, and the remaining checks read
        /// the target settings word.
        /// </summary>
        public bool SupportsCadence => SupportedFeatures.HasFlag(FeatureFlags.Cadence);
        public bool SupportsHeartRate => SupportedFeatures.HasFlag(FeatureFlags.HeartRate);
        public bool SupportsPower => SupportedFeatures.HasFlag(FeatureFlags.Power);

        public bool SupportsTargetPower => SupportedTargetSettings.HasFlag(TargetSettingsFlags.Power);

        /// <summary>
        /// Calibration support is taken from the spin-down target setting.
        /// </summary>
        public bool SupportsCalibration => SupportedTargetSettings.HasFlag(TargetSettingsFlags.SpinDown);

        public bool SupportsBikeSimulation => SupportedTargetSettings.HasFlag(TargetSettingsFlags.BikeSimulationParams);
        public bool SupportsInclination => SupportedTargetSettings.HasFlag(TargetSettingsFlags.Inclination);

        public bool SupportsSetWheelCircumference => SupportedTargetSettings.HasFlag(TargetSettingsFlags.WheelCircumference);
    }
}
