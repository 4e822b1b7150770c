/*
 * Combines several device adapters into one IDeviceAdapter by passing each call on to a private
 * list of sub-adapters. The constructor fills that list once, adding a LorvaVo adapter or ANT and
 * BLE adapters depending on the build, then a simulator. Failures from the adapter constructors
 * are logged, not thrown. State queries merge the sub-adapters' answers, with On ranking above
 * NotReady and NotReady above Unavailable, while device creation and signal lookup return the
 * first non-null answer in list order. After Dispose, every sub-adapter is disposed and dropped;
 * State and GetState report Disposed, and calls that run CheckDisposed throw
 * ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using PeldaRia;
using PeldaRia.Logging;
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.LorvaVo;
using Sydenor.Backend.Device.Simulator;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device
{
    [UsedImplicitly]
    public sealed class MainDeviceAdapter : IDeviceAdapter
    {
        #region Private members
        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Debug logging needs both the logger's debug level and the app config flag.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugAnyDeviceAdapter;
        private static bool Info => log.IsInfoEnabled;

        /// <summary>
        /// Insertion order sets priority for CreateDevice and SignalStrength: LorvaVo then
        /// simulator in LorvaVo builds, otherwise ANT, BLE, then simulator.
        /// </summary>
        private readonly List<IDeviceAdapter> subAdapters = new List<IDeviceAdapter>();
        private IDeviceEnvironment settings;

        #endregion

        #region Public members

        public MainDeviceAdapter(IDeviceEnvironment settings)
        {
            if (Info)
                log.Info("Device main manager starting");

            this.settings = settings;

            // Each Create method checks its own build and config gates, so calling all four is
            // safe in every build.
            CreateAntAdapter();
            CreateBleAdapter();
            CreateTgAdapter();
            CreateSimulatorAdapter();

            if (Info)
                log.Info("Device main manager started");
        }

        private void CreateAntAdapter()
        {
            // ANT is skipped in LorvaVo builds, when disabled by config, or when the platform
            // reports no ANT+ support.
            if (BuildConfig.IsLorvavoApp)
                return;

            if (AppConfig.DisableAntAdapter)
                return;

            if (!AntDeviceAdapterFactory.AntPlusSupported)
                return;

            try
            {
                subAdapters.Add(new AntDeviceAdapter(settings));
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to init AntDeviceAdapter: " + e.Message);
            }
        }

        private void CreateBleAdapter()
        {
            if (BuildConfig.IsLorvavoApp)
                return;

            if (AppConfig.DisableBleAdapter)
                return;

            try
            {
                subAdapters.Add(new BleDeviceAdapter(settings));
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to init BleDeviceAdapter: " + e.Message);
            }
        }

        private void CreateTgAdapter()
        {
            // This is the only adapter added in LorvaVo builds, apart from the simulator.
            if (!BuildConfig.IsLorvavoApp)
                return;

            if (AppConfig.DisableTgAdapter)
                return;

            // The hardware interface is created outside the try block, so an exception here leaves
            // the constructor; it is not logged like the adapter failures.
            var tgHw = TgDeviceAdapterFactory.CreateHwInterface();
            try
            {
                var adapter = new LorvaVoDeviceAdapter(tgHw, settings);
                subAdapters.Add(adapter);
                if (Debug)
                    log.Debug($"Using {nameof(LorvaVoDeviceAdapter)} {tgHw.GetType()}");
            }
            catch (Exception e)
            {
                log.Error(e, $"Unable to init {nameof(LorvaVoDeviceAdapter)} {tgHw.GetType()}: {e.Message}");
            }
        }

        /// <summary>
        /// No build or config gate applies, so the simulator is attempted in every build.
        /// </summary>
        private void CreateSimulatorAdapter()
        {
            try
            {
                subAdapters.Add(new SimulatorDeviceAdapter(settings));
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to init SimulatorDeviceAdapter: " + e.Message);
            }
        }

        public DeviceAdapterState State
        {
            get
            {
                if (IsDisposed)
                    return DeviceAdapterState.Disposed;

                // Example: sub-adapters in states Unavailable, NotReady and On give On;
                // Unavailable and NotReady give NotReady; an empty list gives Unavailable.
                if (subAdapters.Any(a => a.State == DeviceAdapterState.On))
                    return DeviceAdapterState.On;

                if (subAdapters.Any(a => a.State == DeviceAdapterState.NotReady))
                    return DeviceAdapterState.NotReady;

                return DeviceAdapterState.Unavailable;
            }
        }

        public bool IsScanning => subAdapters.Any(adapter => !adapter.IsDisposed && adapter.IsScanning);
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Matches on declared interfaces only, in any state. Interfaces below, by contrast, lists
        /// only adapters that are On.
        /// </summary>
        public IEnumerable<IDeviceAdapter> GetAdapters(
            ConnectionInterface connectionInterface)
        {
            return subAdapters.Where(s => s.Interfaces.Contains(connectionInterface));
        }

        /// <summary>
        /// Duplicates are removed, so an interface served by two On adapters appears once.
        /// </summary>
        public IEnumerable<ConnectionInterface> Interfaces => subAdapters
            .Where(s => s.State == DeviceAdapterState.On)
            .SelectMany(s => s.Interfaces)
            .Distinct();

        public void Reset()
        {
            CheckDisposed();

            foreach (var adapter in subAdapters.Where(adapter => !adapter.IsDisposed))
                adapter.Reset();
        }

        public SignalStrength SignalStrength(string deviceAddress)
        {
            CheckDisposed();

            // Every adapter is asked in list order, disposed ones included; the first non-null
            // strength wins.
            foreach (var adapter in subAdapters)
            {
                var s = adapter.SignalStrength(deviceAddress);
                if (s != null)
                    return s;
            }

            return null;
        }

        public DeviceAdapterState GetState(ConnectionInterface connectionInterface)
        {
            if (IsDisposed)
                return DeviceAdapterState.Disposed;

            // Same ranking as State, limited to the adapters that declare this interface.
            var adapters = subAdapters.Where(m => m.Interfaces.Contains(connectionInterface)).ToArray();
            if (adapters.Any(adapter => adapter.State == DeviceAdapterState.On))
                return DeviceAdapterState.On;

            if (adapters.Any(adapter => adapter.State == DeviceAdapterState.NotReady))
                return DeviceAdapterState.NotReady;

            return DeviceAdapterState.Unavailable;
        }

        public bool StartScan()
        {
            CheckDisposed();

            var result = false;

            // Uses |= rather than ||, so every live adapter is asked to scan even after one
            // succeeds. The result is true if any adapter started.
            foreach (var adapter in subAdapters.Where(adapter => !adapter.IsDisposed))
                result |= adapter.StartScan();

            return result;
        }

        public void StopScan()
        {
            CheckDisposed();

            foreach (var adapter in subAdapters.Where(adapter => !adapter.IsDisposed))
                adapter.StopScan();
        }

        public bool IsDeviceCreated(DeviceInfo deviceInfo)
        {
            // Needs no disposed check: after disposal the list is empty, so this returns false.
            return subAdapters.Any(adapter => adapter.IsDeviceCreated(deviceInfo));
        }

        public BaseDevice CreateDevice(DeviceInfo deviceInfo)
        {
            CheckDisposed();

            if (deviceInfo == null)
                throw new ArgumentNullException(nameof(deviceInfo));

            if (Info)
                log.Info("Creating device: " + deviceInfo.DebugString());

            // Adapters are tried in priority order. An adapter that throws is logged and the next
            // one is tried, and null is returned if none produces a device.
            foreach (var adapter in subAdapters)
            {
                if (adapter.IsDisposed)
                    continue;

                try
                {
                    var d = adapter.CreateDevice(deviceInfo);
                    if (d != null)
                        return d;
                }
                catch (Exception e)
                {
                    log.Error(e, $"Unable to create device {deviceInfo} on {adapter.GetType()}");
                }
            }

            return null;
        }

        public bool ReleaseDevice(BaseDevice device)
        {
            CheckDisposed();

            if (Info)
                log.Info("Releasing device: " + device.DeviceInfo.DebugString());

            // Any stops at the first adapter that reports a release, so later adapters never see
            // this device.
            return subAdapters.Where(adapter => !adapter.IsDisposed).Any(adapter => adapter.ReleaseDevice(device));
        }

        public IEnumerable<BaseDevice> GetDevices()
        {
            CheckDisposed();

            // Builds a new list, so callers get a snapshot that later adapter changes do not
            // alter.
            var list = new List<BaseDevice>();
            foreach (var adapter in subAdapters.Where(adapter => !adapter.IsDisposed))
                list.AddRange(adapter.GetDevices());

            return list;
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            // On the finalizer path (disposing false), only the flag is set; the sub-adapters are
            // left untouched.
            if (disposing)
            {
                subAdapters.ForEach(s => s.Dispose());
                // Clearing the list makes queries that skip CheckDisposed, such as IsScanning and
                // GetAdapters, return empty or false results.
                subAdapters.Clear();
                settings = null;
            }

            IsDisposed = true;
        }

        ~MainDeviceAdapter()
        {
            Dispose(false);
        }

        #endregion

        #region Utils

        private void CheckDisposed()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("MainDeviceAdapter");
        }

        #endregion

        #endregion
    }
}
