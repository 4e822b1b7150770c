/*
 * Turns an error string from the native BLE stack into a numeric code and a description.
 */
using System;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// Error reported by the native BLE stack, passed as "${Code}|${Description}".
    /// </summary>
    public class BleHwInterfaceError
    {
        public int Code { get; }

        public string Description { get; }

        public BleHwInterfaceError(int code, string description)
        {
            Code = code;
            Description = description;
        }

        public static BleHwInterfaceError ParseFromString(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentNullException(nameof(message));
            }

            // Splitting into at most two parts keeps any further '|' in the description: "5|Timed
            // out|retry" gives code 5 and description "Timed out|retry".
            var parts = message.Split(new[] { '|' }, 2);
            if (parts.Length > 1 && int.TryParse(parts[0], out var code))
            {
                return new BleHwInterfaceError(code, parts[1]);
            }

            // With no separator or a non-numeric prefix, as in "Timed out" or "x|y", the whole
            // message becomes the description and the code is 0.
            return new BleHwInterfaceError(0, message);
        }

        public override string ToString()
        {
            return $"BLE error {Code}: {Description}";
        }
    }
}
