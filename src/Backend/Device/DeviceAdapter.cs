/*
 * Base implementation of a device adapter for one connection interface. It tracks discovered and
 * created devices keyed by address, runs scanning through the subclass hooks StartScanInternal and
 * StopScanInternal, and publishes state changes and discoveries on the event aggregator. The State
 * setter is the centre of it: each real change is published, turning On resumes a scan the caller
 * asked for earlier, and any other state stops a running scan. Disposal moves State to Disposed,
 * after which every operation that calls CheckDisposed throws.
 */
using System;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device
{
    public interface IDeviceAdapter : IDisposable
    {
        IEnumerable<ConnectionInterface> Interfaces { get; }
        DeviceAdapterState State { get; }
        bool IsScanning { get; }
        bool StartScan();
        void StopScan();
        bool IsDisposed { get; }
        BaseDevice CreateDevice(DeviceInfo deviceInfo);
        bool ReleaseDevice(BaseDevice device);
        IEnumerable<BaseDevice> GetDevices();
        DeviceAdapterState GetState(ConnectionInterface connectionInterface);
        void Reset();
        SignalStrength SignalStrength(string deviceAddress);
        bool IsDeviceCreated(DeviceInfo deviceInfo);
    }

    /// <summary>
    /// Published by DeviceAdapter each time its State actually changes, carrying the adapter's own
    /// interface and the new state.
    /// </summary>
    public class DeviceAdapterStateChangedMessage
    {
        public ConnectionInterface ConnectionInterface { get; }
        public DeviceAdapterState State { get; }

        public DeviceAdapterStateChangedMessage(ConnectionInterface connectionInterface, DeviceAdapterState state)
        {
            ConnectionInterface = connectionInterface;
            State = state;
        }
    }


    public abstract class DeviceAdapter : EventAggregatorSubscriber, IDeviceAdapter, IDisposable
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        protected abstract ConnectionInterface Interface { get; }
        /// <summary>
        /// Discovered device info keyed by address; emptied when a scan starts and on Reset.
        /// </summary>
        protected readonly Dictionary<string, DeviceInfo> DiscoveredDevicesInternal = new();
        /// <summary>
        /// Devices created by this adapter, keyed by DeviceInfo.Address; IsDeviceCreated,
        /// ReleaseDevice and GetDevices all rely on that key.
        /// </summary>
        protected Dictionary<string, BaseDevice> DevicesInternal = new();
        private DeviceAdapterState state;
        /// <summary>
        /// Set by StartScan and cleared by StopScan, so a scan requested while the adapter is not
        /// On starts once State becomes On.
        /// </summary>
        private bool startScanFlag;
        /// <summary>
        /// Debug logging needs both the logger's debug level and the app-wide adapter debug switch.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugAnyDeviceAdapter;

        protected IDeviceEnvironment EnvironmentSettings { get; }

        protected DeviceAdapter(IDeviceEnvironment settings, IEventAggregator messenger = null) : base(messenger, true)
        {
            EnvironmentSettings = settings;
        }

        /// <summary>
        /// Always a single-element sequence holding this adapter's own interface.
        /// </summary>
        public IEnumerable<ConnectionInterface> Interfaces => new[] { Interface };

        public DeviceAdapterState State
        {
            get => state;
            protected set
            {
                // Assigning the current value does nothing: no message is published and scanning
                // is not touched.
                if (state == value)
                {
                    return;
                }

                state = value;

                messenger.PublishOnCurrentThread(new DeviceAdapterStateChangedMessage(Interface, state));

                // On restarts a pending scan through the public StartScan, which can still return
                // false or throw.
                if (State == DeviceAdapterState.On)
                {
                    if (startScanFlag)
                        StartScan();
                }
                else
                {
                    // Any state other than On, including Disposed, stops a running scan but keeps
                    // startScanFlag, so the scan resumes by itself when the adapter returns to On.
                    if (IsScanning)
                    {
                        IsScanning = false;
                        StopScanInternal();
                    }
                }
            }
        }

        public bool IsScanning { get; private set; }

        public virtual bool IsDisposed => State == DeviceAdapterState.Disposed;

        public virtual void Reset()
        {
            CheckDisposed();

            if (Debug)
            {
                log.Debug($"{GetType().Name} resetting!");
            }

            // StopScan also clears the pending-scan flag, so after a reset the adapter does not
            // rescan on its own when State returns to On.
            StopScan();
            DiscoveredDevicesInternal.Clear();

            // Created devices are released here but not disposed, unlike in ReleaseDevice.
            foreach (var dev in DevicesInternal.Values)
            {
                dev.Release();
            }

            DevicesInternal.Clear();

            if (Debug)
            {
                log.Debug($"{GetType().Name} reset!");
            }
        }

        public DeviceAdapterState GetState(ConnectionInterface connectionInterface)
        {
            // Any interface other than this adapter's own reports Unavailable, e.g. a BLE adapter
            // asked about ANT.
            return connectionInterface.Equals(Interface) ? State : DeviceAdapterState.Unavailable;
        }

        public bool StartScan()
        {
            CheckDisposed();

            // Set before the state check so that a call made while the adapter is off is
            // remembered and replayed by the State setter.
            startScanFlag = true; // Rember that the user intend to scan

            if (State != DeviceAdapterState.On)
            {
                if (Debug)
                {
                    log.Debug($"Adapter {GetType().Name} is not ready! Current state {State}");
                }

                return false;
            }

            // A second StartScan while scanning throws instead of being ignored; StopScan must
            // come first.
            if (IsScanning)
            {
                if (Debug)
                {
                    log.Debug($"Scan {GetType().Name} in progress!");
                }

                throw new InvalidOperationException(
                    "For now we do not support starting scan multiple times");
            }

            if (Debug)
            {
                log.Debug($"Scan {GetType().Name} starting!");
            }

            // re-send all already created devices, as we start "fresh"
            DiscoveredDevicesInternal.Clear();
            // Devices that were already created are announced again as discovered, because the
            // discovered map was just emptied.
            foreach (var dev in DevicesInternal.Values)
            {
                if (Debug)
                {
                    log.Debug($"{GetType().Name} Adding already connected device: {dev.DeviceInfo.DebugString()}");
                }

                PublishDiscoveredDeviceMessage(dev.DeviceInfo);
            }

            // IsScanning takes the subclass result, so a failed start leaves the adapter not
            // scanning while startScanFlag stays set.
            return IsScanning = StartScanInternal();
        }

        public void StopScan()
        {
            CheckDisposed();

            // Cleared even when no scan is running, which cancels a scan requested while the
            // adapter was off.
            startScanFlag = false;

            if (!IsScanning)
            {
                return;
            }

            if (Debug)
            {
                log.Debug($"Scan {GetType().Name} stopping!");
            }

            // IsScanning is cleared before the subclass hook runs, so the adapter counts as
            // stopped even if the hook throws.
            IsScanning = false;
            StopScanInternal();
        }

        protected abstract bool StartScanInternal();

        protected abstract void StopScanInternal();

        protected void PublishDiscoveredDeviceMessage(DeviceInfo info)
        {
            messenger.PublishOnCurrentThread(new DeviceDiscoveredMessage(info));
        }

        #region Device Management

        /// <summary>
        /// Checks only the address key and compares no other DeviceInfo field.
        /// </summary>
        public bool IsDeviceCreated(DeviceInfo deviceInfo)
        {
            //Already created
            return DevicesInternal.ContainsKey(deviceInfo.Address);
        }

        public abstract BaseDevice CreateDevice(DeviceInfo deviceInfo);

        /// <summary>
        /// Releases an existing device.
        /// </summary>
        public virtual bool ReleaseDevice(BaseDevice device)
        {
            CheckDisposed();

            // A device that is not in this adapter's map is left untouched and false is returned.
            if (DevicesInternal.ContainsKey(device.Address))
            {
                // Failures in Release and in Dispose are only logged, so the device is still
                // removed from the map when either step throws.
                try
                {
                    device.Release();
                }
                catch (Exception e)
                {
                    log.Warn(e, "Exception releasing device");
                }

                try
                {
                    (device as IDisposable)?.Dispose();
                }
                catch (Exception e)
                {
                    log.Warn(e, "Exception disposing device");
                }

                return DevicesInternal.Remove(device.Address);
            }

            return false;
        }

        public abstract SignalStrength SignalStrength(string deviceAddress);

        public IEnumerable<BaseDevice> GetDevices()
        {
            return DevicesInternal.Values;
        }

        #endregion

        /// <summary>
        /// Goes through the State setter, so disposal publishes a Disposed state message and stops
        /// any running scan.
        /// </summary>
        protected override void DoDisposeManaged()
        {
            if (State != DeviceAdapterState.Disposed)
            {
                State = DeviceAdapterState.Disposed;
            }
        }

        /// <summary>
        /// Throws ObjectDisposedException named after the concrete type once State is Disposed.
        /// </summary>
        protected virtual void CheckDisposed()
        {
            if (State == DeviceAdapterState.Disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }
    }
}
