/*
 * Runs every known characteristic fix, in array order, on a received BLE response before it is
 * parsed. The caller passes the fix flags that apply to the device.
 */
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.HwInterface;

namespace Sydenor.Backend.Device.Ble.Service
{
    /// <summary>
    /// Repairs characteristic data of devices known to send it wrong, before it is parsed.
    /// </summary>
    public static class BleServiceFix
    {
        private static readonly BaseCharacteristicFix[] Fixes =
        {
            new CyclingPower.FeatureFix(),
            new CyclingPower.MeasurementFix(),
            new Ftms.FeatureFix()
        };

        public static void Fix(FixType fixesToApply, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // With no flags set, the loop is skipped and the response is left as received.
            if (fixesToApply == FixType.None)
            {
                return;
            }

            foreach (var fix in Fixes)
            {
                // Each fix gets the whole flag set and the characteristic.
                fix.Fix(fixesToApply, characteristic, response);
            }
        }
    }
}
