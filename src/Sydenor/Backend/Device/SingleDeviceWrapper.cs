/*
 * Presents a single device as a wrapper device by forwarding its status, commands, name, source
 * types and signal strength to the wrapped instance. The base receives a one-element list and the
 * device's settings. Values are read live from the device, so each setter here throws
 * NotSupportedException instead of storing anything.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Device.Commands;
using Sydenor.UI.Device;
using UnityEngine.Serialization;

namespace Sydenor.Backend.Device
{
    public abstract class SingleDeviceWrapper : WrapperDevice
    {
        protected SingleDeviceWrapper(BaseDevice device)
            : base(new List<BaseDevice>() { device }, device.Settings)
        {
            Device = device ?? throw new ArgumentException("Device can not be null");
        }

        public BaseDevice Device { get; }

        public DeviceInfo DeviceInfo
        {
            get => Device.DeviceInfo;
            protected set => throw new NotSupportedException();
        }

        public override DeviceConnectionStatus ConnectionStatus
        {
            get => Device.ConnectionStatus;
            protected set => throw new NotSupportedException();
        }

        public override bool IsConnected => Device.IsConnected;
        public override CommandType SupportedCommands => Device.SupportedCommands;

        /// <summary>
        /// Returns whatever the wrapped device reports for the command.
        /// </summary>
        public override bool SendCommand(Command command)
        {
            return Device.SendCommand(command);
        }

        public override DeviceSourceType SupportedSourceTypes => DeviceInfo.SupportedSourceTypes;

        public override string Name => Device.Name;

        public override SignalStrength SignalStrength
        {
            get => Device.SignalStrength;
            internal set => throw new NotSupportedException();
        }
    }
}
