/*
 * Turns BLE peripheral, service and characteristic info into readable log strings. Each form
 * starts with the peripheral's name, or nothing when the name is null or empty, followed by its
 * address in brackets; the others then add their own parts after " / ".
 */
using AiUnity.Common.Extensions;
using Sydenor.Backend.Device.Ble.HwInterface;

namespace Sydenor.Backend.Device.Ble.Extension
{
    public static class BleCharacteristicExtension
    {
        public static string ToLogString(this BleCharacteristicInfo info) 
        { 
            // The service part uses the service's plain ToString, not its ToLogString, so the
            // peripheral appears only once in the result.
            return info.Peripheral.ToLogString() + " / " + info.Service.ToString() + " / " + info.ToString();
        }
    }

    public static class BlePeripheralExtension
    {
        public static string ToLogString(this BlePeripheralInfo info) 
        {
            return (info.Name.IsNullOrEmpty() ? "" : info.Name) + "[" + info.Address + "]";
        }
    }

    public static class BleServiceExtension
    {
        public static string ToLogString(this BleServiceInfo info) 
        {
            return (info.Peripheral.Name.IsNullOrEmpty() ? "" : info.Peripheral.Name) + "[" + info.Peripheral.Address + "] / "  + info.ToString();
        }
    }
}
