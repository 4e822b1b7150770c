/*
 * Patches raw fitness machine feature reads before they are parsed, applying each requested fix
 * flag in turn. One fix pads a seven-byte reply to the eight bytes the feature parser demands. The
 * other swaps the inclination target flag for the bike simulation flag in the second 32-bit word.
 * Both rewrite response.Data and warn through WarnOncePerUserOrDebug.
 */
using System;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    public class FeatureFix : BaseCharacteristicFix
    {
        public static readonly Guid Id = BleApi.Characteristics.FitnessMachineFeature;

        public FeatureFix()
            : base(Id)
        {
        }

        protected override void DoFix(FixType fixToApply, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // Padding runs first so that the swap, which touches bytes 4 to 7, sees a full
            // eight-byte buffer.
            if (fixToApply.HasFlag(FixType.FtmsFeature7ByteResponse))
            {
                Fix7ByteResponse(characteristic, response);
            }
            if (fixToApply.HasFlag(FixType.WattbikeFeatureInconsistency))
            {
                FixWattbikeFeature(characteristic, response);
            }
        }

        public static void Fix7ByteResponse(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // Pad a 7 byte response to the expected 8 bytes.
            if (response.Data?.Length == 7)
            {
                WarnOncePerUserOrDebug(characteristic, nameof(Fix7ByteResponse));
                // A fresh array replaces response.Data, and any other length, including null data,
                // passes through unchanged.
                byte[] data = new byte[8];
                Array.Copy(response.Data, data, length: 7);
                data[7] = 0;
                response.Data = data;
            }
        }

        public static void FixWattbikeFeature(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // Wattbike reports Inclination where BikeSimulationParams is meant, so the flags are swapped back.

            var setting = (TargetSettingsFlags) BitConvertHelper.ToUInt32(response.Data, index: 4);
            // When inclination is not reported the data is left as it is; otherwise the settings
            // word is rewritten in place at offset 4.
            if (setting.HasFlag(TargetSettingsFlags.Inclination))
            {
                WarnOncePerUserOrDebug(characteristic, nameof(FixWattbikeFeature));

                // Set inclination to off
                setting = setting & ~(TargetSettingsFlags.Inclination);
                // Set bike simulation to on
                setting = setting | TargetSettingsFlags.BikeSimulationParams;

                // Write back response
                Array.Copy(BitConvertHelper.FromUInt32((uint) setting), 0, response.Data, 4, 4);
            }
        }
    }
}
