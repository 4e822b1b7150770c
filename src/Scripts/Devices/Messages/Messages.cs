/*
 * Message payloads for device events: a connection status change, a discovery, a device in a wrong
 * state, and changed device info. Each constructor throws ArgumentNullException on a null device
 * or info, so receivers can read the property without checking for null.
 */
using System;

namespace Sydenor.Backend.Device.Messages
{
    public class DeviceConnectionStatusChangedMessage
    {
        public BaseDevice Device { get; }

        public DeviceConnectionStatusChangedMessage(BaseDevice device) =>
            Device = device ?? throw new ArgumentNullException("device",
                         "Device can not be null for DeviceConnectionStatusChangedMessage constructor");
    }

    public class DeviceDiscoveredMessage
    {
        public DeviceInfo DeviceInfo { get; }

        public DeviceDiscoveredMessage(DeviceInfo deviceInfo) =>
            DeviceInfo = deviceInfo ?? throw new ArgumentNullException("deviceInfo",
                             "Device info can not be null for DeviceDiscoveredMessage constructor");
    }

    public class DeviceInWrongStateMessage
    {
        public DeviceInfo DeviceInfo { get; }
        public WrongStateType WrongStateType { get; }

        /// <summary>
        /// WrongStateType is Unspecified when the sender gives no reason.
        /// </summary>
        public DeviceInWrongStateMessage(DeviceInfo deviceInfo, WrongStateType type = WrongStateType.Unspecified)
        {
            DeviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo));
            WrongStateType = type;
        }
    }

    public class DeviceInfoChangedMessage
    {
        public DeviceInfo DeviceInfo { get; }

        public DeviceInfoChangedMessage(DeviceInfo deviceInfo) =>
            DeviceInfo = deviceInfo ?? throw new ArgumentNullException("deviceInfo",
                             "Device info can not be null for DeviceInfoChangedMessage constructor");
    }
}
