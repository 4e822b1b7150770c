/*
 * Parses a cycling power measurement from raw bytes. The flags word and the signed power always
 * take the first four bytes. Each optional field that a flag names then follows in a fixed order,
 * read at a running index that moves forward by the field's size. Any read failure comes out as an
 * ArgumentException that carries the data as hex.
 */
using System;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;

namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    // Reference: https://www.bluetooth.com/specifications/gatt/viewer?attributeXmlFile=org.bluetooth.characteristic.cycling_power_measurement.xml

    public class MeasurementValue : SuccessOnlyCharacteristicValue
    {
        /// <summary>
        /// Raw balance byte meaning no valid balance; PedalBalance stays null for it.
        /// </summary>
        private const byte InvalidPedalBalance = 0xFF;

        public MeasurementFlags Flags { get; }

        /// <summary>
        /// Instantaneous power in watts.
        /// </summary>
        public short Power { get; }

        /// <summary>
        /// Pedal power balance in percent, null when invalid.
        /// </summary>
        public double? PedalBalance { get; }

        /// <summary>
        /// Worked out from the flags on every read. When the bit is clear the result is Unknown,
        /// not right.
        /// </summary>
        public PedalPowerBalanceReference PedalPowerBalanceReference =>
            Flags.HasFlag(MeasurementFlags.PedalPowerBalanceReferenceLeft) ? PedalPowerBalanceReference.Left : PedalPowerBalanceReference.Unknown;

        public WheelRevolution? WheelRevolution { get; }

        public CrankRevolution? CrankRevolution { get; }

        public MeasurementValue(byte[] data) : base(BleApi.Characteristics.CyclingPowerMeasurement, data)
        {
            // Four bytes is the minimum: two for the flags and two for the power, the only fields
            // read in every case.
            if (data == null || data.Length < 4)
            {
                throw new ArgumentException($"Invalid data for {Id.ToLogString()}: {data?.ToHexString()}.", nameof(data));
            }

            try
            {
                Flags = (MeasurementFlags)BitConvertHelper.ToUInt16(data, 0);
                Power = BitConvertHelper.ToInt16(data, 2);
                var index = 4;

                if (Flags.HasFlag(MeasurementFlags.PedalPowerBalancePresent))
                {
                    // The byte counts half-percent steps, so a raw 101 gives 50.5 percent.
                    var balance = BitConvertHelper.ToUInt8(data, index);
                    if (balance != InvalidPedalBalance)
                    {
                        PedalBalance = balance / 2d;
                    }

                    // The index moves on even for the invalid value, because the byte is still in
                    // the packet.
                    index += 1;
                }

                if (Flags.HasFlag(MeasurementFlags.AccumulatedTorquePresent))
                {
                    // Torque isn't kept, but its two bytes must be skipped so that the later
                    // fields are read at the right offsets.
                    index += 2;
                }

                if (Flags.HasFlag(MeasurementFlags.WheelRevolutionDataPresent))
                {
                    // Wheel data is six bytes: a 32-bit count, then a 16-bit time. With flags
                    // 0x0011 (balance and wheel) it starts at index 5, and flagged crank data
                    // would start at 11.
                    WheelRevolution = new WheelRevolution
                    {
                        Count = BitConvertHelper.ToUInt32(data, index),
                        Time = BitConvertHelper.ToUInt16(data, index + 4)
                    };
                    index += 6;
                }

                if (Flags.HasFlag(MeasurementFlags.CrankRevolutionDataPresent))
                {
                    // Crank data is four bytes, a 16-bit count then a 16-bit time. As the last
                    // field read, it needs no index update.
                    CrankRevolution = new CrankRevolution
                    {
                        Count = BitConvertHelper.ToUInt16(data, index),
                        Time = BitConvertHelper.ToUInt16(data, index + 2)
                    };
                }
            }
            catch (ArgumentException e)
            {
                // Both caught exception types are wrapped in the same ArgumentException, with the
                // cause kept as the inner exception, so callers handle just one type.
                throw new ArgumentException($"Invalid data for {Id.ToLogString()}: {data.ToHexString()}.", nameof(data), e);
            }
            catch (IndexOutOfRangeException e)
            {
                throw new ArgumentException($"Invalid data for {Id.ToLogString()}: {data.ToHexString()}.", nameof(data), e);
            }
        }
    }
}
