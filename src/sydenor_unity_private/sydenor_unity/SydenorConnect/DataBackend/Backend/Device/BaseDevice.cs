using System;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Training.Sample;
using Sydenor.UI.Device;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Provides sample data from single device source.
    /// </summary>
    public abstract class BaseDevice : AbstractDevice, ISampleSource
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Instance of single device, may be mixed with others (allowing multiple device sources support per single one).
        /// Warning: Returns enumeration of this device, never empty.
        /// </summary>
        public override IEnumerable<BaseDevice> SourceDevices { get; }

        public override SourceDeviceType Type => SourceDeviceType.SimpleDevice;

        public override DeviceSourceType SupportedSourceTypes => DeviceInfo.SupportedSourceTypes;

        /// <summary>
        /// Source supports <see cref="SydenorAttribute"/>.
        /// </summary>
        public IEnumerable<SydenorAttribute> SupportedAttributes => DeviceInfo.SupportedAttributes;

        /// <summary>
        /// Subscriptions go to the sampleChanged backing field rather than to a plain event field.
        /// </summary>
        public event EventHandler<TrainingSample> SampleChanged
        {
            add => sampleChanged += value;
            remove => sampleChanged -= value;
        }

        /// <summary>
        /// Weak event backing <see cref="SampleChanged"/>.
        /// </summary>
        protected WeakEvent<EventHandler<TrainingSample>> sampleChanged;

        public abstract IEnumerable<TrainingSample> CurrentValues { get; }
        public abstract TrainingSample CurrentValue(SydenorAttribute attribute);

        public override string Name => DeviceInfo.Name;

        /// <summary>
        /// Source device connection status.
        /// </summary>
        public override DeviceConnectionStatus ConnectionStatus
        {
            get => connectionStatus;
            protected set
            {
                // Assigning the current value returns early, so no duplicate status message is
                // published.
                if (connectionStatus == value)
                    return;

                // Released is final. Every later assignment is ignored with a warning, so a
                // released device never publishes another status.
                if (connectionStatus == DeviceConnectionStatus.Released)
                {
                    log.Warn("Should not change the state of released device");
                    return;
                }

                // The field is updated before publishing, so handlers reading ConnectionStatus see
                // the new value.
                connectionStatus = value;
                Publish(new DeviceConnectionStatusChangedMessage(this));
            }
        }
        /// <summary>
        /// New devices start Disconnected, so IsConnected is false until a subclass sets Connected.
        /// </summary>
        DeviceConnectionStatus connectionStatus = DeviceConnectionStatus.Disconnected;

        /// <summary>
        /// Information about source device itself.
        /// </summary>
        public DeviceInfo DeviceInfo
        {
            get => deviceInfo;
            protected set
            {
                // Null is rejected before assignment, so the previous DeviceInfo stays and no
                // change message is sent.
                deviceInfo = value ?? throw new ArgumentNullException(nameof(DeviceInfo), "Value assigned to DeviceInfo can not be null");
                Publish(new DeviceInfoChangedMessage(deviceInfo));
            }
        }
        private DeviceInfo deviceInfo;

        /// <summary>
        /// Address of device. Addresses of various device implementations
        /// should be in same format like their source external format
        /// e.g. for Bluetooth e.g. CB-EA-5B-1D-E2-7D
        /// or for Ant e.g. ANT+[0]-111, etc.
        /// </summary>
        public string Address => DeviceInfo.Address;

        /// <inheritdoc />
        public override bool IsConnected => connectionStatus == DeviceConnectionStatus.Connected;

        /// <summary>
        /// Data asociated with current medium.
        /// </summary>
        public DeviceHwData DeviceHwData { get; } = new DeviceHwData();

        protected BaseDevice(DeviceInfo info, IDeviceEnvironment settings, IEventAggregator messenger = null) : base(settings, messenger)
        {
            // The field is assigned directly, bypassing the setter: no DeviceInfoChangedMessage is
            // published and a null info is not rejected here.
            deviceInfo = info;
            // A single-element array holding this device, so SourceDevices is never empty for a
            // simple device.
            SourceDevices = new[] { this };
        }

        protected internal virtual void Release()
        {
            // This goes through the setter, so Released is published once. Repeat calls hit the
            // equality check and do nothing.
            ConnectionStatus = DeviceConnectionStatus.Released;
        }
    }
}
