/*
 * Parses an Indoor Bike Data notification. It reads the 16-bit flags, then moves an index through
 * the payload. Speed, cadence, power and heart rate are read when the flags announce them, and the
 * other announced fields are skipped by their byte widths. Absent fields stay null, and speed is
 * converted to the unit the caller passes. A read past the end that raises ArgumentException or
 * IndexOutOfRangeException is rethrown as a single ArgumentException with the payload in hex.
 */
using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    /// <summary>
    /// Indoor Bike Data (0x2AD2): flags (uint16) followed by the fields the flags announce, in the order of the specification.
    /// </summary>
    public class IndoorBikeDataValue : SuccessOnlyCharacteristicValue
    {
        public IndoorBikeDataFlag Flags { get; }

        /// <summary>
        /// Instantaneous speed in the unit asked for.
        /// </summary>
        public double? InstantSpeed { get; }

        /// <summary>
        /// Instantaneous cadence in rpm.
        /// </summary>
        public double? InstantCadence { get; }

        /// <summary>
        /// Instantaneous power in watts.
        /// </summary>
        public double? InstantPower { get; }

        public double? HeartRate { get; }

        public IndoorBikeDataValue(byte[] data, Unit speedUnit)
            : base(BleApi.Characteristics.IndoorBikeData, data)
        {
            // At least the two flag bytes are required. Null data lands here too, which is why the
            // message uses ?. on data.
            if (data == null || data.Length < 2)
            {
                throw new ArgumentException($"Invalid data for {Id.ToLogString()} {data?.ToHexString()}.", nameof(data));
            }

            try
            {
                Flags = (IndoorBikeDataFlag)BitConvertHelper.ToUInt16(data, 0);
                // The first field starts right after the two flag bytes.
                var index = 2;

                // Instantaneous speed is present when "More Data" is NOT set (uint16, 0.01 km/h)
                if (!Flags.HasFlag(IndoorBikeDataFlag.MoreData))
                {
                    // The raw value counts 0.01 km/h, so raw 2550 gives 25.5 km/h before
                    // conversion to speedUnit.
                    var speedKmh = BitConvertHelper.ToUInt16(data, index) * 0.01;
                    InstantSpeed = UnitConverter.ConvertSpeed(speedKmh, Unit.KilometersPerHour, speedUnit);
                    index += 2;
                }

                // A skipped field still advances the index, so every later field is read at its
                // true offset. The checks must keep the field order of the payload.
                if (Flags.HasFlag(IndoorBikeDataFlag.AverageSpeed))
                {
                    index += 2;
                }

                if (Flags.HasFlag(IndoorBikeDataFlag.InstantCadence))
                {
                    // Cadence counts half rpm, so raw 180 gives 90 rpm.
                    InstantCadence = BitConvertHelper.ToUInt16(data, index) * 0.5;
                    index += 2;
                }

                if (Flags.HasFlag(IndoorBikeDataFlag.AverageCadence))
                {
                    index += 2;
                }

                if (Flags.HasFlag(IndoorBikeDataFlag.TotalDistance))
                {
                    // Total distance is three bytes wide, unlike the two-byte fields around it.
                    index += 3;
                }

                if (Flags.HasFlag(IndoorBikeDataFlag.ResistanceLevel))
                {
                    index += 2;
                }

                if (Flags.HasFlag(IndoorBikeDataFlag.InstantPower))
                {
                    // Power is read as signed, so a negative value is kept.
                    InstantPower = BitConvertHelper.ToInt16(data, index);
                    index += 2;
                }

                if (Flags.HasFlag(IndoorBikeDataFlag.AveragePower))
                {
                    index += 2;
                }

                if (Flags.HasFlag(IndoorBikeDataFlag.ExpendedEnergy))
                {
                    // Expended energy takes five bytes in all.
                    index += 5;
                }

                if (Flags.HasFlag(IndoorBikeDataFlag.HeartRate))
                {
                    // Heart rate is the last field read, so the index is not advanced after it.
                    HeartRate = BitConvertHelper.ToUInt8(data, index);
                }
            }
            catch (ArgumentException e)
            {
                // The cause is kept as the inner exception.
                throw new ArgumentException($"Invalid data for {Id.ToLogString()} {data.ToHexString()}.", nameof(data), e);
            }
            catch (IndexOutOfRangeException e)
            {
                throw new ArgumentException($"Invalid data for {Id.ToLogString()} {data.ToHexString()}.", nameof(data), e);
            }
        }
    }
}
