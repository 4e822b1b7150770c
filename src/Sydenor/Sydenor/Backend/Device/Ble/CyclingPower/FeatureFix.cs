/*
 * Repairs cycling power feature reads that deliver only two bytes by padding the value in place to
 * the four bytes FeatureValue requires, when the matching FixType flag is enabled.
 */
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using System;

namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    public class FeatureFix : BaseCharacteristicFix
    {
        public FeatureFix() : base(BleApi.Characteristics.CyclingPowerFeature)
        {
        }

        protected override void DoFix(FixType fixToApply, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            if (fixToApply.HasFlag(FixType.CyclingPowerFeature16BitResponse))
            {
                Fix16BitResponse(characteristic, response);
            }
        }

        public static void Fix16BitResponse(BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // Only a two-byte value is changed; null data and every other length pass through
            // untouched.
            if (response.Data?.Length == 2)
            {
                // Not official BLE response -> 2 bytes only!
                // missing 2 bytes with type support

                WarnOncePerUserOrDebug(characteristic, nameof(Fix16BitResponse));

                var newData = new byte[4];

                // The received bytes stay in the low positions and the upper two are zero, so
                // every flag held there reads as unset.
                Array.Copy(response.Data, newData, 2);

                newData[2] = 0;
                newData[3] = 0;

                response.Data = newData;
            }
        }
    }
}
