using Caliburn.Micro;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Storage;
using Sydenor.UI.Device;
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Provide some common interface for all device (sample sources).
    /// </summary>
    public abstract class AbstractDevice : EventAggregatorSubscriber, ISourceDevice, IDeviceCommandProcessor, IDataSerializable<SourceDeviceData>
    {
        /// <summary>
        /// Setting some device specific configuration.
        /// </summary>
        public IDeviceEnvironment Settings { get; }

        /// <summary>
        /// Device supported sample value types, like <see cref="DeviceSourceType.Speed"/> or <see cref="DeviceSourceType.Cadence"/>.
        /// </summary>
        public abstract DeviceSourceType SupportedSourceTypes { get; }
        /// <summary>
        /// Device name shown to user.
        /// </summary>
        /// <returns>Device name.</returns>
        public abstract string Name { get; }

        /// <summary>
        /// Enumeration of all single device contained in this instance.
        /// </summary>
        public abstract IEnumerable<BaseDevice> SourceDevices { get; }

        /// <summary>
        /// Returns device type (<see cref="Sydenor.Backend.Device.SourceDeviceType"/>).
        /// </summary>
        public abstract SourceDeviceType Type { get; }

        /// <summary>
        /// Device supported command bit flag list, like <see cref="CommandType.Power"/> or <see cref="CommandType.Level"/>.
        /// </summary>
        public abstract CommandType SupportedCommands { get; }

        /// <summary>
        /// Bit flag supporting individual command bit fag value.
        /// </summary>
        /// <param name="flags">Query command flags</param>
        /// <returns>True if contains all bit flags.</returns>
        public bool SupportsCommands(CommandType flags)
        {
            // HasFlag is true only when every bit in flags is set, so a combined query fails if
            // any one command is missing. A zero query is always true.
            return SupportedCommands.HasFlag(flags);
        }

        public abstract bool IsConnected { get; }

        /// <summary>
        /// Serialize this device instance to data class.
        /// </summary>
        /// <returns>New serialized data.</returns>
        public virtual SourceDeviceData ToData()
        {
            return SourceDeviceData.From(this);
        }

        /// <summary>
        /// Device Signal strength.
        /// </summary>
        public virtual SignalStrength SignalStrength { get; internal set; }

        /// <summary>
        /// Device connection status.
        /// </summary>
        public abstract DeviceConnectionStatus ConnectionStatus { get; protected set; }


        /// <summary>
        /// Settings is stored as passed; null is not rejected here.
        /// </summary>
        protected AbstractDevice(IDeviceEnvironment settings, IEventAggregator messenger = null) : base(messenger, true)
        {
            Settings = settings;
        }

        /// <summary>
        /// By default the command is reported as not handled. Devices that accept commands override
        /// this.
        /// </summary>
        public virtual bool SendCommand(Command command)
        {
            return false;
        }

        protected void Publish(object message)
        {
            // With no messenger the message is dropped without error, so devices can be built
            // without an event aggregator.
            messenger?.PublishOnCurrentThread(message);
        }
    }
}
