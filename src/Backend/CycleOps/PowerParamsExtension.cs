/*
 * Formats a PowerParams for logs as its runtime type name plus its power value.
 */
using PeldaRia.Maths;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.Device.Ble.CycleOps
{
    public static class PowerParamsExtension
    {
        public static string ToLogString(this PowerParams param)
        {
            return $"{param.GetType()} [power: {param.Power}]";
        }
    }
}
