/*
 * Rewrites cycling power measurement bytes in place before they are decoded. Each correction runs
 * only when its FixType flag is enabled, the payload has an exact length and flag pattern, and the
 * peripheral's name contains a specific marker. The checks run in a fixed sequence on one shared
 * buffer, so a correction that clears a flag bit changes what the later checks see.
 */
using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;

namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    public class MeasurementFix : BaseCharacteristicFix
    {
        public MeasurementFix() : base(BleApi.Characteristics.CyclingPowerMeasurement)
        {
        }

        protected override void DoFix(FixType fixToApply, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            if (fixToApply.HasFlag(FixType.WattbikeEndian))
            {
                FixWattbikeAtomEndianIssue(characteristic, response);
            }

            if (fixToApply.HasFlag(FixType.EliteDiretoXMissingCrankRevolution))
            {
                FixEliteDiretoXMissingCrankRevolutionIssue(characteristic, response);
            }

            if (fixToApply.HasFlag(FixType.EliteDiretoXMissingSecondByteFlagsData))
            {
                FixEliteDiretoXMissingSecondByteFlagsDataIssue(characteristic, response);
            }

            if (fixToApply.HasFlag(FixType.StrydMissingCrankRevolution))
            {
                FixStrydMissingCrankRevolutionIssue(characteristic, response);
            }

            if (fixToApply.HasFlag(FixType.V3BadCrankRevolutionData))
            {
                FixV3BadCrankRevolutionDataIssue(characteristic, response);
            }
        }

        public static void FixWattbikeAtomEndianIssue(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // Matches flag bytes arriving as 0 then 3, meaning the two bytes of the little-endian
            // flags field are in swapped order, and puts them back as 3 then 0.
            if ((response.Data?.Length >= 2) && (response.Data[0] == 0) && (response.Data[1] == 3))
            {
                // A null peripheral name counts as no match.
                if (characteristic.Peripheral.Name?.Contains("WattbikeAtom") ?? false)
                {
                    WarnOncePerUserOrDebug(characteristic, nameof(FixWattbikeAtomEndianIssue));

                    // BE/LE issue on Watbike Atom
                    response.Data[0] = 3;
                    response.Data[1] = 0;
                }
            }
        }

        public static void FixEliteDiretoXMissingCrankRevolutionIssue(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            if ((response.Data?.Length == 11) && ((response.Data[0] == 0x33) || (response.Data[0] == 0x31)) && (response.Data[1] == 0))
            {
                if (characteristic.Peripheral.Name?.Contains("DIRETO X") ?? false)
                {
                    // The mask clears bit 5 of the first flag byte, which turns 0x33 into 0x13 or
                    // 0x31 into 0x11, so the decoder no longer expects crank revolution data.
                    WarnOncePerUserOrDebug(characteristic, nameof(FixEliteDiretoXMissingCrankRevolutionIssue));

                    // Missing crank revolution issue on Direto X
                    response.Data[0] &= 0b_1101_1111;
                }
            }
        }

        public static void FixEliteDiretoXMissingSecondByteFlagsDataIssue(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // The fifteen-byte length keeps this apart from the eleven-byte case above; any
            // nonzero second flag byte is zeroed.
            if ((response.Data?.Length == 15) && ((response.Data[0] == 0x33) || (response.Data[0] == 0x31)) && (response.Data[1] != 0))
            {
                if (characteristic.Peripheral.Name?.Contains("DIRETO X") ?? false)
                {
                    WarnOncePerUserOrDebug(characteristic, nameof(FixEliteDiretoXMissingSecondByteFlagsDataIssue));

                    // Second flags byte present on Direto X -> clear it
                    response.Data[1] = 0;
                }
            }
        }

        public static void FixStrydMissingCrankRevolutionIssue(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // Here the first flag byte must be bit 5 alone, so clearing that bit leaves no flags
            // set in a four-byte frame.
            if ((response.Data?.Length == 4) && (response.Data[0] == 0b_0010_0000) && (response.Data[1] == 0))
            {
                if (characteristic.Peripheral.Name?.Contains("Stryd") ?? false)
                {
                    WarnOncePerUserOrDebug(characteristic, nameof(FixStrydMissingCrankRevolutionIssue));

                    // Missing crank revolution issue on Stryd
                    response.Data[0] &= 0b_1101_1111;
                }
            }
        }

        public static void FixV3BadCrankRevolutionDataIssue(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // Eight-byte frames with 0x23 or 0x21 become 0x03 or 0x01 once bit 5 is cleared.
            if ((response.Data?.Length == 8) && ((response.Data[0] == 0x23) || (response.Data[0] == 0x21)) && (response.Data[1] == 0))
            {
                if (characteristic.Peripheral.Name?.Contains("V3 BLE") ?? false)
                {
                    WarnOncePerUserOrDebug(characteristic, nameof(FixV3BadCrankRevolutionDataIssue));

                    // Missing crank revolution issue on V3
                    response.Data[0] &= 0b_1101_1111;
                }
            }
        }
    }
}
