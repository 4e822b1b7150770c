/*
 * Runs the automatic device setup: it subscribes to discovery and connection-status messages,
 * starts a scan and arms a one-shot timer. Each discovered device is matched to the first source
 * type in SourceTypes that it supports and the bike device set still lacks, then held in
 * pendingDevices until it connects, fails or closes. A connected device is set as that source, and
 * the controller finishes and calls onComplete once the set is complete or the timer fires. Cancel
 * and Dispose finish without the callback, and the finished flag makes every later message or tick
 * do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Device;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Autoscan
{
    /// <summary>
    /// Scans for devices and connects the first suitable one for each empty source of the bike device set
    /// (trainer and power first), one after the other. Calls the completion action when the set is complete or the scan times out.
    /// </summary>
    public class AutoscanController : IHandle<DeviceDiscoveredMessage>, IHandle<DeviceConnectionStatusChangedMessage>, IDisposable
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Time after construction when Complete runs even if the set is still incomplete.
        /// </summary>
        private static readonly TimeSpan ScanTimeout = TimeSpan.FromSeconds(20);

        // Sources filled by the autoscan, in order of importance
        private static readonly DeviceSourceType[] SourceTypes =
        {
            DeviceSourceType.CyclingControllable,
            DeviceSourceType.CyclingPower,
            DeviceSourceType.CyclingCadence,
            DeviceSourceType.HeartRate
        };

        private readonly Action onComplete;
        private readonly DeviceSetManager deviceSetManager;
        private readonly IEventAggregator messenger;
        /// <summary>
        /// Device being connected, with the source it is meant to fill; the discovery handler
        /// returns early while this holds an entry, so it never holds more than one.
        /// </summary>
        private readonly Dictionary<BaseDevice, DeviceSourceType> pendingDevices = new Dictionary<BaseDevice, DeviceSourceType>();
        private Timer timeoutTimer;
        /// <summary>
        /// Set once by Finish and never reset; both handlers and Complete return early after it is
        /// set.
        /// </summary>
        private bool finished;

        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugAnyDeviceAdapter;

        public AutoscanProgress Progress { get; private set; } = AutoscanProgress.None;

        public AutoscanController(Action onComplete)
        {
            this.onComplete = onComplete;
            deviceSetManager = IoC.Get<DeviceSetManager>();
            messenger = IoC.Get<IEventAggregator>();
            messenger.Subscribe(this);

            // The period is Timeout.InfiniteTimeSpan, so the callback fires once, after 20
            // seconds; if the autoscan already finished, Complete returns at once.
            timeoutTimer = new Timer(new UITimerCallbackMonitor(state => Complete()), null, ScanTimeout, Timeout.InfiniteTimeSpan);

            Progress = AutoscanProgress.Scan;
            // A failed StartScan is only logged; the timer still completes the autoscan when it
            // fires.
            if (!deviceSetManager.DeviceAdapter.StartScan())
            {
                log.Warn("Autoscan: unable to start scan");
            }
        }

        public void Handle(DeviceDiscoveredMessage message)
        {
            var deviceSet = deviceSetManager.BikeDeviceSet;
            // one device at a time: setting a source releases the devices that the set does not hold
            if (finished || deviceSet == null || pendingDevices.Count > 0)
            {
                return;
            }

            var info = message.DeviceInfo;
            // Example: a device that supports power and cadence, when the set already has a power
            // source, gets CyclingCadence; the trainer type is checked first whenever the device
            // supports it.
            var type = SourceTypes.FirstOrDefault(t =>
                                                        info.SupportedSourceTypes.HasFlag(t) &&
                                                        deviceSet.GetSource(t) == null &&
                                                        !pendingDevices.ContainsValue(t));
            if (type == DeviceSourceType.None || pendingDevices.Keys.Any(d => d.Address == info.Address))
            {
                return;
            }

            // A null device drops this discovery, and scanning goes on for the next one.
            var device = deviceSetManager.DeviceAdapter.CreateDevice(info);
            if (device == null)
            {
                return;
            }

            if (Debug)
            {
                log.Debug($"Autoscan: connecting {info.Name} [{info.Address}] as {type}");
            }

            Progress = type == DeviceSourceType.CyclingControllable || type == DeviceSourceType.CyclingPower
                ? AutoscanProgress.ConnectPower
                : AutoscanProgress.ConnectOther;

            pendingDevices[device] = type;
            // A device that is already connected is assigned at once instead of waiting for a
            // status-change message.
            if (device.ConnectionStatus == DeviceConnectionStatus.Connected)
            {
                OnDeviceConnected(device);
            }
        }

        public void Handle(DeviceConnectionStatusChangedMessage message)
        {
            var device = message.Device;
            // Only the status of the device in pendingDevices matters; messages about other
            // devices are ignored.
            if (finished || device == null || !pendingDevices.ContainsKey(device))
            {
                return;
            }

            switch (device.ConnectionStatus)
            {
                case DeviceConnectionStatus.Connected:
                    OnDeviceConnected(device);
                    break;
                case DeviceConnectionStatus.Failed:
                case DeviceConnectionStatus.Closed:
                    // A failed or closed device frees the slot, so a later discovery can try
                    // another device; with nothing pending, UpdateProgress sets Progress back to
                    // Scan.
                    pendingDevices.Remove(device);
                    deviceSetManager.ReleaseRemovedDevices();
                    UpdateProgress();
                    break;
            }
        }

        /// <summary>
        /// Stops the autoscan without calling the completion action.
        /// </summary>
        public void Cancel()
        {
            Finish();
        }

        public void Dispose()
        {
            Finish();
        }

        private void OnDeviceConnected(BaseDevice device)
        {
            var type = pendingDevices[device];
            // The entry is removed before SetSource, so the slot is free whether the assignment
            // works or throws.
            pendingDevices.Remove(device);

            try
            {
                // A trainer is the power source too
                if (type == DeviceSourceType.CyclingControllable && deviceSetManager.BikeDeviceSet?.PowerSource == null &&
                    device.SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingPower))
                {
                    deviceSetManager.SetSource(DeviceSourceType.CyclingPower, device);
                }

                deviceSetManager.SetSource(type, device);
            }
            catch (ArgumentException e)
            {
                log.Warn(e, $"Autoscan: device {device.Name} can not be set as {type}");
            }
            finally
            {
                // Runs after a successful or a failed assignment alike.
                deviceSetManager.ReleaseRemovedDevices();
            }

            // A missing bike device set counts as complete through the ?? true and ends the
            // autoscan.
            if (deviceSetManager.BikeDeviceSet?.IsDeviceSetComplete() ?? true)
            {
                Complete();
                return;
            }

            UpdateProgress();
        }

        /// <summary>
        /// Shows Scan when nothing is pending; otherwise ConnectPower if a trainer or power source
        /// is pending, else ConnectOther.
        /// </summary>
        private void UpdateProgress()
        {
            if (pendingDevices.Count == 0)
            {
                Progress = AutoscanProgress.Scan;
            }
            else
            {
                Progress = pendingDevices.Values.Any(t => t == DeviceSourceType.CyclingControllable || t == DeviceSourceType.CyclingPower)
                    ? AutoscanProgress.ConnectPower
                    : AutoscanProgress.ConnectOther;
            }
        }

        private void Complete()
        {
            if (finished)
            {
                return;
            }

            // Finish runs before onComplete, so by the time the callback runs, the timer is
            // disposed, messages are unsubscribed and the scan is stopped.
            Finish();
            onComplete?.Invoke();
        }

        /// <summary>
        /// Teardown shared by Complete, Cancel and Dispose that runs at most once, in this order:
        /// timer, subscription, pending devices, scan, and then the release of devices the set no
        /// longer holds.
        /// </summary>
        private void Finish()
        {
            if (finished)
            {
                return;
            }

            finished = true;
            timeoutTimer?.Dispose();
            timeoutTimer = null;
            messenger.Unsubscribe(this);

            pendingDevices.Clear();
            // StopScan is skipped when the adapter is already disposed.
            if (deviceSetManager.DeviceAdapter.State != DeviceAdapterState.Disposed)
            {
                deviceSetManager.DeviceAdapter.StopScan();
            }

            deviceSetManager.ReleaseRemovedDevices();
        }
    }
}
