using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Rsc
{
    /// <summary>
    /// RSC Measurement (0x2A53): flags, speed (uint16, 1/256 m/s), cadence (uint8, steps/min),
    /// then the optional stride length and total distance.
    /// </summary>
    public class MeasurementValue : SuccessOnlyCharacteristicValue
    {
        public MeasurementFlags Flags { get; }

        /// <summary>
        /// Instantaneous speed in m/s.
        /// </summary>
        public double Speed { get; }

        /// <summary>
        /// Instantaneous cadence in steps per minute.
        /// </summary>
        public byte Cadence { get; }

        public MeasurementValue(byte[] data) : base(BleApi.Characteristics.RscMeasurement, data)
        {
            if (data == null || data.Length < 4)
            {
                throw new ArgumentException($"Invalid data for {Id.ToLogString()} {data?.ToHexString()}.", nameof(data));
            }

            Flags = (MeasurementFlags)BitConvertHelper.ToUInt8(data, 0);
            Speed = BitConvertHelper.ToUInt16(data, 1) / 256d;
            Cadence = BitConvertHelper.ToUInt8(data, 3);
        }
    }
}
