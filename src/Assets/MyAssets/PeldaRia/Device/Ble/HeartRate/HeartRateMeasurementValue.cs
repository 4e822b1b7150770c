/*
 * Parses a heart rate measurement notification by reading a flags byte and then the
 * beats-per-minute value. The value is one byte, or a two-byte unsigned value when the format flag
 * is set. Only the flags byte and the rate are read.
 */
using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.HeartRate
{
    public class HeartRateMeasurementValue : SuccessOnlyCharacteristicValue
    {
        [Flags]
        private enum HrmFlags
        {
            Format = 0x01,
            SensorContactStatus1 = 0x02,
            SensorContactStatus2 = 0x04,
            Energy = 0x08,
            RR = 0x10
        }

        private enum HrmFormat
        {
            Short = 0,
            Long
        }

        private HrmFormat Format { get; }
        public int BeatsPerMinute { get; }

        public HeartRateMeasurementValue(byte[] data)
            : base(BleApi.Characteristics.HrMeasurement, data)
        {
            const int headerSize = 1;
            const int beatsPerMinuteShortSize = 1;
            const int beatsPerMinuteLongSize = 2;
            // Two bytes is the minimum for any packet, while a long-format packet needs three,
            // which is checked only once the format is known.
            const int minimalShortFormatLength = headerSize + beatsPerMinuteShortSize;
            const int minimalLongFormatLength = headerSize + beatsPerMinuteLongSize;

            if (data == null || data.Length < minimalShortFormatLength)
            {
                throw new ArgumentException($"Invalid data for {Id.ToLogString()} {data?.ToHexString()}.", nameof(data));
            }

            HrmFlags flags = (HrmFlags) BitConvertHelper.ToUInt8(data, index: 0);
            // For example, flags 0x00 followed by 0x48 gives 72 beats per minute; with flags 0x01
            // the next two bytes are read as one 16-bit value.
            Format = flags.HasFlag(HrmFlags.Format) ? HrmFormat.Long : HrmFormat.Short;

            if (Format == HrmFormat.Short)
            {
                BeatsPerMinute = BitConvertHelper.ToUInt8(data, index: 1);
            }
            else
            {
                if (data.Length < minimalLongFormatLength)
                {
                    throw new ArgumentException($"Invalid data for {Id.ToLogString()} with long format {data.ToHexString()}.", nameof(data));
                }
                BeatsPerMinute = BitConvertHelper.ToUInt16(data, index: 1);
            }
        }
    }
}
