/*
 * Decodes the one-byte body sensor location characteristic into a location enum, and throws
 * ArgumentException for null data or any other length.
 */
using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.HeartRate
{
    public class BodySensorLocationValue : SuccessOnlyCharacteristicValue
    {
        public BodySensorLocation SensorLocation { get; }

        public BodySensorLocationValue(byte[] data)
            : base(BleApi.Characteristics.BodySensorLocation, data)
        {
            if (data == null || data.Length != 1)
            {
                throw new ArgumentException($"Invalid data for {Id.ToLogString()} {data?.ToHexString()}.", nameof(data));
            }
            // The byte is cast without a range check, so unknown codes pass through as unnamed
            // enum values.
            SensorLocation = (BodySensorLocation) BitConvertHelper.ToUInt8(data, index: 0);
        }
    }
}
