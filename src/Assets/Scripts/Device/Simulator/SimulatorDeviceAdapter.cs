/*
 * Simulates a device adapter: a scan publishes one generated DeviceInfo per second from a fixed
 * catalogue of device types, and CreateDevice turns matching infos into SimulatorDevice objects. A
 * one-second timer sweeps each device's signal strength between -100 and 0. A device address
 * encodes its catalogue row, so the commands given at creation match the type announced during the
 * scan. TurnOn and TurnOff move the adapter between On and NotReady and connect or disconnect
 * every created device. A scan ends through StopScanInternal's cancellation or after a 60 second
 * timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.Logging;
using Sydenor.UI.Device;
using Sydenor.UI.Device.Extensions;
using PeldaRia.Extensions;
using PeldaRia.Maths;
using PeldaRia.Utils;
using ConnectionInterface = Sydenor.Backend.Device.ConnectionInterface;

namespace Sydenor.Backend.Device.Simulator
{
    public class SimulatorDeviceAdapter : DeviceAdapter
    {
        #region private fields

        private const DeviceSourceType RunningPodDevice         = DeviceSourceType.RunningCadence | DeviceSourceType.RunningSpeed;
        private const DeviceSourceType RunningPowerDevice       = DeviceSourceType.RunningCadence | DeviceSourceType.RunningSpeed | DeviceSourceType.RunningPower;
        private const DeviceSourceType RunningTreadmillDevice   = DeviceSourceType.RunningControllable | DeviceSourceType.RunningSpeed;
        private const DeviceSourceType RunningSuperDevice       = DeviceSourceType.RunningCadence | DeviceSourceType.RunningSpeed | DeviceSourceType.RunningPower | DeviceSourceType.RunningControllable | DeviceSourceType.HeartRate;
        private const DeviceSourceType CyclingBikeDevice        = DeviceSourceType.CyclingSpeedToPower | DeviceSourceType.CyclingCadence | DeviceSourceType.CyclingControllable | DeviceSourceType.CyclingPower;
        private const DeviceSourceType CyclingDeviceSet         = DeviceSourceType.CyclingSpeedToPower | DeviceSourceType.CyclingCadence | DeviceSourceType.CyclingControllable | DeviceSourceType.CyclingPower | DeviceSourceType.HeartRate;

        /// <summary>
        /// Catalogue of simulated device types, 11 rows. Scan number n uses row n % 11, and
        /// CommandsByAddress maps an address back to the same row, so reordering rows changes names
        /// and commands together.
        /// </summary>
        private static readonly (string Name, string Manufacturer, IEnumerable<SydenorAttribute> SupportedAttributes, DeviceSourceType SupportedSourceTypes, CommandType Commands)[] DeviceParams =
        {
            ("Cycling SuperDevice", "Sydenor", SuperDeviceAttributes, CyclingDeviceSet, CommandType.CyclingDevice),
            ("Running SuperDevice", "Sydenor", SuperDeviceAttributes, RunningSuperDevice, CommandType.RunningDevice),
            ("Cycling Device", "EvriNia", FitnessDeviceAttributes, CyclingBikeDevice, CommandType.CyclingDevice),
            ("Treadmill Device", "EvriNia", FitnessDeviceAttributes, RunningTreadmillDevice, CommandType.RunningDevice),
            ("Cycling Power Device", "SportSoft", new HashSet<SydenorAttribute> { SydenorAttribute.Power }, DeviceSourceType.CyclingPower, CommandType.GetBatteryLevel | CommandType.GetSensorLocation),
            ("Running Power Device", "Sydenor", FitnessDeviceAttributes, RunningPowerDevice, CommandType.GetBatteryLevel | CommandType.GetSensorLocation),
            ("Running Speed Device", "Sydenor", new HashSet<SydenorAttribute> { SydenorAttribute.Speed, SydenorAttribute.Cadence }, RunningPodDevice, CommandType.GetBatteryLevel | CommandType.GetSensorLocation),
            ("Cycling Speed Device", "Vim.Perk", new HashSet<SydenorAttribute> { SydenorAttribute.Speed }, DeviceSourceType.CyclingSpeedToPower, CommandType.GetBatteryLevel | CommandType.GetSensorLocation),
            ("Cycling Cadence Device", "Vim.Perk", new HashSet<SydenorAttribute> { SydenorAttribute.Cadence }, DeviceSourceType.CyclingCadence, CommandType.GetBatteryLevel | CommandType.GetSensorLocation),
            ("Cycling S&C Device", null, new HashSet<SydenorAttribute> { SydenorAttribute.Speed, SydenorAttribute.Cadence }, DeviceSourceType.CyclingCadence | DeviceSourceType.CyclingSpeedToPower, CommandType.GetBatteryLevel | CommandType.GetSensorLocation),
            ("Heart Rate Device", "Sydenor", new HashSet<SydenorAttribute> { SydenorAttribute.HeartRate }, DeviceSourceType.HeartRate, CommandType.GetBatteryLevel | CommandType.GetSensorLocation),
        };

        /// <summary>
        /// Static initializers run in declaration order, so this and MaxScanDevices must stay below
        /// DeviceParams.
        /// </summary>
        private static readonly int DevicesTypesCount = DeviceParams.Length;

        private static readonly TimeSpan ScanTimeout = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Each scan announces every type twice: 22 devices, one per second.
        /// </summary>
        private static readonly int MaxScanDevices = DevicesTypesCount * 2;

        /// <summary>
        /// Expression-bodied, so each access builds a new set and catalogue rows never share one
        /// instance.
        /// </summary>
        private static IEnumerable<SydenorAttribute> SuperDeviceAttributes =>
            new HashSet<SydenorAttribute> { SydenorAttribute.Power, SydenorAttribute.Speed, SydenorAttribute.Cadence, SydenorAttribute.HeartRate };

        private static IEnumerable<SydenorAttribute> FitnessDeviceAttributes =>
            new HashSet<SydenorAttribute> { SydenorAttribute.Power, SydenorAttribute.Speed, SydenorAttribute.Cadence };

        #endregion

        #region statics

        private static readonly NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// A property, so the log level and AppConfig flag are read again on every check.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugAnyDeviceAdapter;

        #endregion

        #region public members

        /// <summary>
        /// RSSI change per timer tick for a device with no stored step yet; a stored step flips
        /// sign at -100 and 0.
        /// </summary>
        public int SimulateSignalStrengthStep { get; set; } = 5;

        #endregion

        #region public constructors

        public SimulatorDeviceAdapter(IDeviceEnvironment settings)
            : base(settings)
        {
            // First tick after 2000 ms, then every 1000 ms. The Unknown state lets the first
            // TurnOn or TurnOff take effect.
            timer = new Timer((TimerCallback) new UITimerCallbackMonitor(TimerCallback), null, 2000, 1000);
            State = DeviceAdapterState.Unknown;
        }

        #endregion

        #region DeviceAdapter implementation

        protected override ConnectionInterface Interface => ConnectionInterface.Simulator;

        public void TurnOff()
        {
            CheckDisposed();

            // Ignored unless the adapter is On or still Unknown, so repeated calls do nothing.
            if (State != DeviceAdapterState.On && State != DeviceAdapterState.Unknown)
            {
                return;
            }

            State = DeviceAdapterState.NotReady;

            foreach (var dev in DevicesInternal.Values.Cast<SimulatorDevice>())
            {
                dev.Disconnect();
            }
        }

        public void TurnOn()
        {
            CheckDisposed();
            
            // Ignored unless the adapter is NotReady or still Unknown.
            if (State != DeviceAdapterState.NotReady && State != DeviceAdapterState.Unknown)
            {
                return;
            }

            State = DeviceAdapterState.On;

            foreach (var dev in DevicesInternal.Values.Cast<SimulatorDevice>())
            {
                dev.Connect();
            }
        }

        public override BaseDevice CreateDevice(DeviceInfo deviceInfo)
        {
            CheckDisposed();

            if (Interface != deviceInfo.Interface)
            {
                if (Debug)
                {
                    log.Debug("Device " + deviceInfo.DebugString() + " cannot be created, not supported interface!");
                }
                return null;
            }

            // Creating the same address twice returns the existing device instead of a second one.
            if (IsDeviceCreated(deviceInfo))
            {
                if (Debug)
                {
                    log.Debug("Device " + deviceInfo.DebugString() + " already exists!");
                }
                return DevicesInternal[deviceInfo.Address];
            }

            SimulatorDevice device;

            try
            {
                // Commands come from the address; for an address with no digits int.Parse throws
                // inside this try, and the method returns null.
                device = new SimulatorDevice(deviceInfo, EnvironmentSettings, messenger, CommandsByAddress(deviceInfo.Address));
            }
            catch (Exception e)
            {
                log.Warn(e, $"Unable to create {deviceInfo} on {nameof(SimulatorDeviceAdapter)}");
                return null;
            }

            // Builds a new dictionary instead of adding to the current one, so a loop already
            // enumerating the old one, such as TimerCallback, is not disturbed.
            DevicesInternal = new Dictionary<string, BaseDevice>(DevicesInternal) { { device.Address, device } };

            // Devices created while the adapter is not On stay disconnected until TurnOn.
            if (State == DeviceAdapterState.On)
            {
                device.Connect();
            }

            if (Debug)
            {
                log.Debug("Device " + deviceInfo.DebugString() + " created!");
            }

            return device;
        }

        protected override void DoDisposeManaged()
        {
            Reset();

            timer?.Dispose();
            // Nulled so that a timer callback still running after disposal returns at once.
            timer = null;

            base.DoDisposeManaged();
        }

        public override SignalStrength SignalStrength(string deviceAddress)
        {
            CheckDisposed();
            return DevicesInternal.GetValueOrDefault(deviceAddress)?.SignalStrength;
        }

        protected override bool StartScanInternal()
        {
            // A second start while a scan task is still running leaves that task alone and still
            // reports success.
            if (searchTask == null || searchTask.IsCompleted)
            {
                if (Debug)
                {
                    log.Debug("Scan not running yet, starting!");
                }

                // One token cancels both the device loop and the timeout delay below.
                tokenSource = new CancellationTokenSource();
                var ct = tokenSource.Token;

                searchTask = Task.Run(async () =>
                {
                    if (Debug)
                    {
                        log.Debug("Scan started!");
                    }

                    ct.ThrowIfCancellationRequested();

                    for (var i = 0; i < MaxScanDevices; i++)
                    {
                        // Cancelling the token makes Delay throw, ending the task as cancelled
                        // before the next device is published.
                        await Task.Delay(TimeSpan.FromSeconds(1), ct);
                        ct.ThrowIfCancellationRequested();

                        // Device i is announced about i + 1 seconds after the start, so all 22 are
                        // out after about 22 s, well before the 60 s timeout.
                        PublishDiscoveredDeviceMessage(GenerateDiscoveredDevice(i));
                    }

                    if (Debug)
                    {
                        log.Debug("Scan: no more devices!");
                    }
                }, ct);

                // A separate 60 s timeout. The continuation uses CancellationToken.None so it
                // still runs when the delay is cancelled; only an elapsed timeout calls StopScan.
                Task.Delay(ScanTimeout, ct).ContinueWith(t =>
                {
                    if (t.IsCanceled)
                    {
                        if (Debug)
                        {
                            log.Debug("Scan canceled!");
                        }
                    }
                    else
                    {
                        if (Debug)
                        {
                            log.Debug("Scan finished, timeout elapsed!");
                        }

                        StopScan();
                    }
                }, CancellationToken.None);
            }

            return true;
        }

        protected override void StopScanInternal()
        {
            // Nothing to cancel when no scan was started or it has already been stopped.
            if (tokenSource == null)
            {
                if (Debug)
                {
                    log.Debug("Stop scan internal called, no scan running!");
                }

                return;
            }

            lock (tokenSource)
            {
                if (Debug)
                {
                    log.Debug("Stop scan internal called, cancelling scan!");
                }

                tokenSource.Cancel();
                tokenSource.Dispose();
                // Cleared so the next StartScanInternal creates a fresh source and a later stop
                // sees no running scan.
                tokenSource = null;
            }
        }

        #endregion

        #region private members

        /// <summary>
        /// Maps a scan number to a catalogue row and a copy index. With 11 rows, number 13 gives
        /// row 2 and copy 2, so the name is Cycling Device 2 and the address ::NFA14::.
        /// </summary>
        public DeviceInfo GenerateDiscoveredDevice(int number)
        {
            var devIndex = number % DevicesTypesCount;
            var devNum = number / DevicesTypesCount + 1;

            var devInfo = new DeviceInfo.DeviceInfoBuilder(Interface, $"::NFA{number + 1}::")
                .Name($"{DeviceParams[devIndex].Name} {devNum}")
                .Manufacturer(DeviceParams[devIndex].Manufacturer)
                .AddAttributes(DeviceParams[devIndex].SupportedAttributes)
                .AddSourceTypes(DeviceParams[devIndex].SupportedSourceTypes)
                .Build();

            return devInfo;
        }

        // callback for updating device signal strengths - simulation
        private void TimerCallback(object state)
        {
            if (timer == null)
            {
                return;
            }

            foreach (var device in DevicesInternal.Values)
            {
                UpdateSignalStrength(device);
            }
        }

        // update signal strength - 1 second timer callback
        private void UpdateSignalStrength(BaseDevice device)
        {
            if (device == null)
            {
                return;
            }

            // While NotReady the sweep pauses, and the strength is set to -100 whenever it is
            // missing or not exactly 0.
            if (State == DeviceAdapterState.NotReady)
            {
                if (device.SignalStrength?.Value != 0)
                {
                    device.SignalStrength = new SignalStrength(-100);
                }

                return;
            }

            // Each address keeps its own step and direction between ticks.
            if (!simulateSignalStrengthStepDictionary.TryGetValue(device.Address, out var rssiStep))
            {
                rssiStep = SimulateSignalStrengthStep;
            }

            // A device with no strength yet starts at -50; otherwise the step is added and clamped
            // to -100..0. With step 5, -50 reaches 0 after ten ticks.
            var rssi = new SignalStrength(VTMath.Clamp(device.SignalStrength?.Value + rssiStep ?? -50, -100, 0));

            // At either bound the direction reverses, so with step 5 the value goes 0, -5, -10 and
            // so on down to -100, then back up.
            if (rssi.Value == -100 || rssi.Value == 0)
            {
                rssiStep = -rssiStep;
            }

            simulateSignalStrengthStepDictionary[device.Address] = rssiStep;
            device.SignalStrength = rssi;
        }

        /// <summary>
        /// Takes the first run of digits as the 1-based scan number: ::NFA14:: gives 14, then row
        /// (14 - 1) % 11 = 2, the Cycling Device commands.
        /// </summary>
        private static CommandType CommandsByAddress(string address)
        {
            var number = Regex.Match(address, @"\d+").Value;
            var val = (int.Parse(number)-1) % DevicesTypesCount;
            return DeviceParams[val].Commands;
        }

        /// <summary>
        /// Current RSSI step per device address; an entry is added on a device's first sweep and
        /// kept from then on.
        /// </summary>
        private readonly Dictionary<string, int> simulateSignalStrengthStepDictionary = new Dictionary<string, int>();

        private Timer timer;
        private Task searchTask;
        private CancellationTokenSource tokenSource;

        #endregion
    }
}
