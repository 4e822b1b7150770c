/*
 * Runs ANT device discovery and device creation on top of a platform hardware interface. The
 * constructor obtains the interface and mirrors its native state into State, then follows later
 * changes through AntStateChangedEvent. During a scan, each discovered channel is merged into a
 * ScanDevicesCache and stored in DiscoveredDevicesInternal under its channel id string. The merged
 * entry is published whenever it has a name. DeviceInfoChangedMessage for ANT also refreshes the
 * cache. CreateDevice and ReleaseDevice build or drop AntDevice instances keyed by address.
 * Disposal unhooks the state event before the interface itself is disposed in the unmanaged phase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Ant.HwInterface.Win;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Device.Scan;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ant {
    public class AntDeviceAdapter: DeviceAdapter, IHandle<DeviceInfoChangedMessage> {
        /// <summary>
        /// Holds the merged DeviceInfo per device. Scan callbacks, created devices and info change
        /// messages all feed it, and GetInfo reads back the combined result.
        /// </summary>
        private readonly ScanDevicesCache scanDevicesCache= new ScanDevicesCache();

        /// <summary>
        /// Null when no platform interface could be created. Members that use it check for that
        /// first and then return false or null, or do nothing.
        /// </summary>
        private IAntHwInterface hwInterface;

        /// <summary>
        /// Debug output needs both the logger's debug level and one of the two AppConfig switches.
        /// </summary>
        private static bool Debug => AntDeviceAdapter.log.IsDebugEnabled && (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);

        protected override ConnectionInterface Interface => ConnectionInterface.ANT;

        public AntDeviceAdapter(IDeviceEnvironment settings)
            : base(settings)
        {
            // here detect interface works
            this.hwInterface = AntDeviceAdapterFactory.CreatePlatformHwInterface();
            // Without a hardware interface the adapter stays Unavailable and never subscribes to
            // state changes.
            if (this.hwInterface == null)
            {
                this.State = DeviceAdapterState.Unavailable;
            }
            else
            {
                // The current native state is taken first, so State is right even before any
                // change event fires.
                this.State = AntDeviceAdapter.StateFromNativeState(this.hwInterface.AntState);
                this.hwInterface.AntStateChangedEvent += this.HwInterfaceOnAntStateChangedEvent;
            }
        }

        protected override bool StartScanInternal()
        {
            // Short-circuits to false when there is no interface. Otherwise the interface reports
            // whether scanning started, and ChannelDiscoveredCallback receives its discoveries.
            return this.hwInterface != null && this.hwInterface.StartScan(this.ChannelDiscoveredCallback);
        }

        /// <summary>Receive a <see cref="DeviceInfo" /> change message</summary>
        /// <param name="message">The message that was published</param>
        /// <remarks>
        /// We need to ensure we publish whenever the <see cref="DeviceInfo"/> is changed,
        /// meaning that <see cref="IDeviceChangedMessage"/>. The flow is a bit dum because the
        /// <see cref="DeviceInfo"/> is created here but it is a result of changes.
        /// </remarks>
        void IHandle<DeviceInfoChangedMessage>.Handle(DeviceInfoChangedMessage message)
        {
            DeviceInfo newInfo = message.DeviceInfo;
            // Messages for other connection interfaces are ignored, so only ANT info reaches this
            // cache.
            if (newInfo.Interface == this.Interface)
            {
                this.scanDevicesCache.Update(newInfo);
            }
        }

        private void ChannelDiscoveredCallback(IAntHwInterface source, Scan.AntChannelInfo advInfo)
        {
            if (AntDeviceAdapter.Debug)
            {
                AntDeviceAdapter.log.Debug($"Device discovered: {advInfo}");
            }

            // The channel id string keys both the cache and DiscoveredDevicesInternal. Repeated
            // discoveries of one channel therefore overwrite a single entry.
            string deviceUniqueId = advInfo.ChannelId.ToString();

            this.scanDevicesCache.Update(advInfo);
            // The cache's combined view is read back instead of using advInfo directly, so what is
            // stored and published includes data from earlier updates.
            DeviceInfo update = this.scanDevicesCache.GetInfo(deviceUniqueId);
            this.DiscoveredDevicesInternal[deviceUniqueId] = update;

            this.TryPublishDiscoveredDeviceMessage(update);
        }

        private void TryPublishDiscoveredDeviceMessage(DeviceInfo info)
        {
            // Unnamed entries are stored but not published. A later callback for the same channel
            // whose merged info has a name publishes it then.
            if (!string.IsNullOrEmpty(info.Name))
            {
                this.PublishDiscoveredDeviceMessage(info);
            }
        }

        protected override void StopScanInternal()
        {
            this.hwInterface?.StopScan();
        }

        /// <summary>
        /// CheckDisposed runs before the argument checks. Null info throws, while a missing
        /// interface or non-ANT info gives null.
        /// </summary>
        public override BaseDevice CreateDevice(DeviceInfo deviceInfo)
        {
            this.CheckDisposed();

            if (deviceInfo == null)
            {
                throw new ArgumentNullException("deviceInfo");
            }

            if (this.hwInterface == null)
            {
                return null;
            }

            if (deviceInfo.Interface != this.Interface)
            {
                return null;
            }

            // Asking twice for the same address returns the device already created rather than a
            // second instance.
            if (this.IsDeviceCreated(deviceInfo))
            {
                if (AntDeviceAdapter.Debug)
                {
                    AntDeviceAdapter.log.Debug("Device " + deviceInfo.DebugString() + " already exists!");
                }

                return this.DevicesInternal[deviceInfo.Address];
            }

            // The device type encoded in the address picks the concrete class. Unsupported types
            // throw ArgumentOutOfRangeException from the factory, before the cache or dictionary
            // is touched.
            AntDevice device = AntDeviceFactory.CreateDevice(deviceInfo, this.EnvironmentSettings, this.hwInterface, this.messenger);

            // update the scan's cache.  Otherwise, the silent scan for background pairing may not find the device!
            this.scanDevicesCache.Update(deviceInfo);

            // A new dictionary is built and assigned instead of adding to the current one, so
            // anyone holding the previous dictionary keeps an unchanged snapshot.
            this.DevicesInternal = new Dictionary<string, BaseDevice>(this.DevicesInternal)
                               {
                                   { device.Address, device }
                               };

            if (AntDeviceAdapter.Debug)
            {
                AntDeviceAdapter.log.Debug("Device " + deviceInfo.DebugString() + " created!");
            }

            return device;
        }

        public override bool ReleaseDevice(BaseDevice device)
        {
            this.CheckDisposed();

            if (this.hwInterface == null)
            {
                return false;
            }

            // Devices that are not AntDevice instances are refused with false before the base
            // release runs.
            AntDevice antDevice = device as AntDevice;
            if (antDevice == null)
            {
                return false;
            }

            if (AntDeviceAdapter.Debug)
            {
                AntDeviceAdapter.log.Debug("Disposing device " + antDevice.DeviceInfo.DebugString() + "!");
            }

            bool success = base.ReleaseDevice(antDevice);

            return success;
        }

        protected override void DoDisposeManaged()
        {
            this.Reset();

            // IMPORTANT: DisposeUnmanaged is called from the base.Dispose()
            if (this.hwInterface != null)
            {
                // Only the event is unhooked here. The interface itself is disposed later, in
                // DoDisposeUnmanaged.
                this.hwInterface.AntStateChangedEvent -= this.HwInterfaceOnAntStateChangedEvent;
            }

            base.DoDisposeManaged();
        }

        protected override void DoDisposeUnmanaged()
        {
            // Base unmanaged cleanup runs before the hardware interface is disposed.
            base.DoDisposeUnmanaged();
            this.hwInterface?.Dispose();
        }

        protected override void CheckDisposed()
        {
            base.CheckDisposed();
            // A disposed hardware interface counts as a disposed adapter, even when the adapter
            // itself has not been disposed.
            if (this.hwInterface != null && this.hwInterface.IsDisposed)
            {
                throw new ObjectDisposedException("hwInterface");
            }
        }

        public override SignalStrength SignalStrength(string deviceAddress)
        {
            return null;
        }

        private void HwInterfaceOnAntStateChangedEvent(IAntHwInterface sender, AntState state)
        {
            this.State = AntDeviceAdapter.StateFromNativeState(state);
        }

        /// <summary>
        /// Both ready states count as On, with or without a free channel. Any unlisted native value
        /// maps to Unknown.
        /// </summary>
        private static DeviceAdapterState StateFromNativeState(AntState nativeState)
        {
            switch (nativeState)
            {
                case AntState.ReadyNoChannelAvailable:
                case AntState.Ready:
                    return DeviceAdapterState.On;

                case AntState.NotReady:
                    return DeviceAdapterState.NotReady;

                case AntState.Unavailable:
                    return DeviceAdapterState.Unavailable;

                case AntState.Disposed:
                    return DeviceAdapterState.Disposed;

                default:
                    return DeviceAdapterState.Unknown;
            }
        }

        private static readonly NLogger log = SydenorLogger.GetLogger();
    }
}
