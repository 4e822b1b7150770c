/*
 * Builds log lines in a fixed four-column layout, device / service / characteristic / message,
 * where a column the source lacks is filled with "-". For example, a peripheral log reads
 * "Name[address] / - / - / message" and a characteristic log reads "Name[address] / service /
 * characteristic / message".
 */
using Sydenor.Backend.Device.Ble.HwInterface;
using static AiUnity.Common.Extensions.LinqExtensions;
    
namespace Sydenor.Backend.Device.Logging
{
    public static class DeviceLogFormatter
    {
        public static string Format(DeviceInfo info, string message)
        {
            return $"{info.ToLogString()} / - / - / {message}";
        }
        
        public static string Format(BlePeripheralInfo peripheral, string message)
        {
            return $"{peripheral.ToLogString()} / - / - / {message}";
        }
        
        public static string Format(BleServiceInfo service, string message)
        {
            return $"{service.ToLogString()} / - / {message}";
        }
        
        public static string Format(BleCharacteristicInfo characteristic, string message)
        {
            return $"{characteristic.ToLogString()} / {message}";
        }
        
        public static string ToLogString(this DeviceInfo info)
        {
            // A null or empty name leaves only the bracketed address, "[address]".
            return $"{(info.Name.IsNullOrEmpty() ? "" : info.Name)}[{info.Address}]";
        }
        
        public static string ToLogString(this BlePeripheralInfo info)
        {
            return $"{(info.Name.IsNullOrEmpty() ? "" : info.Name)}[{info.Address}]";
        }
        
        /// <summary>
        /// Gives "peripheral / service" and relies on BleServiceInfo's own ToString for the second
        /// column.
        /// </summary>
        public static string ToLogString(this BleServiceInfo info)
        {
            return $"{info.Peripheral.ToLogString()} / {info}";
        }

        /// <summary>
        /// Fills the device, service and characteristic columns, each characteristic column coming
        /// from ToString.
        /// </summary>
        public static string ToLogString(this BleCharacteristicInfo info)
        {
            return $"{info.Peripheral.ToLogString()} / {info.Service} / {info}";
        }
    }
}
