/*
 * Converts a hardware-interface error into a command response code; every error maps to
 * OperationFailed, whatever its code or description.
 */
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public static class BleHwInterfaceErrorExtension
    {
        public static CommandResponseCode ToDeviceCommandResponseType(this BleHwInterfaceError error)
        {
            return CommandResponseCode.OperationFailed;
        }
    }
}
