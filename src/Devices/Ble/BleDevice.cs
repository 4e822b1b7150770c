/*
 * Models one Bluetooth LE peripheral as a device. It connects when the radio is on, discovers the
 * peripheral's services and wraps each recognised service UUID in a service object that supplies
 * samples, commands and hardware details. Control runs from the constructor or a radio state
 * change through ConnectToPeripheralIfPossible to PeripheralConnectedAction,
 * ServicesDiscoveredAction, CreateServices and AddService. Each later service state change calls
 * CheckAndSetConnectionStatus, which marks the device Connected once nothing is pending or
 * preparing. Cycling power and FTMS services wait for characteristic discovery to pick a subclass,
 * and CycleOps can wait for a PnP ID. A disconnect tears the services down and retries the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Extensions;
using PeldaRia.Logging;
using Sydenor.Backend.Device.Ble.CycleOps;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.HeartRate;
using Sydenor.Backend.Device.Ble.Battery;
using Sydenor.Backend.Device.Ble.DeviceInformation;
using Sydenor.Backend.Device.Ble.Ftms;
using Sydenor.Backend.Device.Ble.Elite;
using Sydenor.Backend.Device.Ble.Rsc;
using Sydenor.Backend.Device.Ble.Csc;
using Sydenor.Backend.Device.Ble.CyclingPower;
using Sydenor.Backend.Device.Ble.StagesCycling;
using Sydenor.Backend.Device.Ble.Tacx;
using Sydenor.Backend.Device.Ble.LorvaVo;
using Sydenor.Backend.Device.Ble.Wattbike;
using Sydenor.Backend.Device.Ble.Allaria;
using Sydenor.Backend.Utils;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device.Ble
{
    /// <summary>
    /// Shares its service sets across all the hardware callbacks below, so connection status is
    /// worked out from their combined contents rather than from any single callback.
    /// </summary>
    public class BleDevice : BaseDevice
    {
        #region Fields

        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Verbose logging needs both the logger's debug level and the application's BLE debug
        /// switch.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugBleDevice;

        private readonly IBleHwInterface hwInterface;
        /// <summary>
        /// Null when Bluetooth was not on at construction or the lookup failed; the BleState.On
        /// handler tries the lookup again.
        /// </summary>
        private BlePeripheralInfo peripheral { get; set; }
        /// <summary>
        /// Set only after the CreateServices loop has finished, so a service that becomes ready
        /// during the loop cannot mark the device Connected early; cleared again on disconnect.
        /// </summary>
        private bool servicesCreated;

        /// <summary>
        /// Once set by a connect failure, nothing in this class clears it, and
        /// ConnectToPeripheralIfPossible refuses to connect while it is true.
        /// </summary>
        public bool OutOfChannelConnectFail { get; private set; }

        /// <summary>
        /// Every service UUID ever discovered, added with UnionWith and cleared only in Release. It
        /// therefore survives disconnects, and the vendor checks below keep working across
        /// reconnects.
        /// </summary>
        private readonly HashSet<Guid> allServices = new HashSet<Guid>();
        /// <summary>
        /// Live service wrappers. They are cleared on disconnect and Release, and a service is
        /// dropped when it reports Failed.
        /// </summary>
        private readonly HashSet<BleService> services = new HashSet<BleService>();
        /// <summary>
        /// Services that have been discovered but not yet built, either waiting for characteristic
        /// discovery or, for CycleOps, for a PnP ID. While any remain, the device is not reported
        /// Connected.
        /// </summary>
        private readonly HashSet<BleServiceInfo> pendingServices = new HashSet<BleServiceInfo>();
        /// <summary>
        /// Only services matching these UUIDs have their SampleChanged events forwarded; other
        /// services never reach sampleChanged.
        /// </summary>
        private readonly HashSet<Guid> listenSamplesServices = new HashSet<Guid>(new[]
        {
            BleApi.Services.HeartRate,
            BleApi.Services.Csc,
            BleApi.Services.Rsc,
            BleApi.Services.CyclingPower,
            BleApi.Services.FitnessMachine
        });
        /// <summary>
        /// Only services matching these UUIDs feed BleServiceCharacteristicChanged, which fills
        /// DeviceHwData.
        /// </summary>
        private readonly HashSet<Guid> listenCharacteristicsServices = new HashSet<Guid>(new[]
        {
            BleApi.Services.DeviceInfo,
            BleApi.Services.Battery,
            BleApi.Services.HeartRate,
            BleApi.Services.Csc,
            BleApi.Services.Rsc,
            BleApi.Services.CyclingPower
        });

        #endregion

        #region Constructor

        /// <summary>
        /// Rejects a null info or address, subscribes to radio state and tries to connect at once.
        /// If the radio is off, peripheral stays null and the connection waits for BleState.On.
        /// </summary>
        internal BleDevice(
            DeviceInfo info,
            IDeviceEnvironment settings,
            IBleHwInterface hwInterface,
            Caliburn.Micro.IEventAggregator messenger = default
            )
            : base(info, settings, messenger)
        {
            if (info == null) throw new ArgumentNullException(nameof(info), $"{nameof(DeviceInfo)} can not be null when creating new {nameof(BleDevice)}.");
            if (info.Address == null) throw new ArgumentNullException(nameof(info), $"{nameof(info.Address)} can not be null when creating new {nameof(BleDevice)}");
            this.hwInterface = hwInterface ?? throw new ArgumentNullException(nameof(hwInterface));
            hwInterface.BluetoothStateChangedEvent += BluetoothStateChangedEvent;
            peripheral = GetPeripheral(info);
            ConnectToPeripheralIfPossible();
        }

        #endregion

        #region Device Listeners

        #region Disconnection

        /// <summary>
        /// Returns after one log line when the status is already Released. Otherwise it releases
        /// the services, empties all three sets and unsubscribes from the hardware events.
        /// </summary>
        protected internal override void Release()
        {
            if (ConnectionStatus == DeviceConnectionStatus.Released)
            {
                log.Info(DeviceLogFormatter.Format(peripheral, "Calling Release on already released BleDevice"));
                return;
            }
            base.Release();
            foreach (var service in services) service.Release();
            allServices.Clear();
            services.Clear();
            pendingServices.Clear();
            // The disconnect handler is only subscribed when GetPeripheral found a peripheral, so
            // it is only removed in that case.
            if (peripheral != null)
            {
                hwInterface.PeripheralDisconnectedEvent -= PeripheralDisconnected;
                hwInterface.ReleasePeripheral(peripheral);
            }
            hwInterface.BluetoothStateChangedEvent -= BluetoothStateChangedEvent;
        }

        /// <summary>
        /// Passes the same handler used for hardware disconnect events, so a deliberate disconnect
        /// also runs the cleanup and reconnect path.
        /// </summary>
        private void Disconnect(PeripheralDisconnectedCallback callback)
        {
            if (ConnectionStatus == DeviceConnectionStatus.Disconnected) return;
            hwInterface.DisconnectPeripheral(peripheral, callback);
        }

        #endregion

        #region SendCommand

        /// <summary>
        /// Routes a command to the highest-ranked service that supports it and returns false when
        /// none does.
        /// </summary>
        public override bool SendCommand(Command command)
        {
            var service = GetBestServiceForCommand(command.Type);
            if (service == null) return false;

            // Simulation parameters bound for an FTMS service are chained behind a system-weight
            // command. The return value then reports whether the weight command was sent, not the
            // simulation command.
            if (command.Type == CommandType.SetSimParameters &&
                BleApi.Services.FitnessMachine.Equals(service.ServiceInfo.Id))
            {
                var weightSetterService = GetBestServiceForCommand(CommandType.SetSystemWeight);
                if (weightSetterService != null)
                {
                    var wrappedCommand = CommandFactory.SetSystemWeight(status =>
                    {
                        // The simulation command goes out only after the weight is accepted. On
                        // failure, the original command's action receives the weight command's
                        // response code.
                        if (status.IsSuccess)
                        {
                            service.SendCommand(command);
                        }
                        else
                        {
                            command.InvokeAction(status.ResponseCode);
                        }
                    });
                    return weightSetterService.SendCommand(wrappedCommand);
                }
            }

            return service.SendCommand(command);
        }

        #region Sample

        /// <summary>
        /// Because a valid value is required, this reads from the highest-ranked service that
        /// currently holds a non-null value, and returns null when no service does.
        /// </summary>
        public override TrainingSample CurrentValue(SydenorAttribute attribute)
        {
            return GetBestServiceForAttribute(attribute, true)?.CurrentValue(attribute);
        }

        #endregion

        #endregion

        /// <summary>
        /// Gives one sample per supported attribute, skipping attributes without a current value.
        /// </summary>
        public override IEnumerable<TrainingSample> CurrentValues => SupportedAttributes.Select(CurrentValue).Where(x => x != null);
        /// <summary>
        /// ORs together the command flags of every live service and gives None when there are no
        /// services.
        /// </summary>
        public override CommandType SupportedCommands => services.Aggregate(CommandType.None, (current, service) => current | service.SupportedCommands);

        #endregion

        #region DeviceInfo

        /// <summary>
        /// True only when both the FTMS and the Elite vendor service UUIDs were discovered.
        /// </summary>
        public bool RequiresStartTrainingSession() => allServices.Contains(BleApi.Services.FitnessMachine) && IsElite();

        private bool IsElite() =>allServices.Contains(BleApi.Services.EliteTrainers);

        private bool IsWattbike() => allServices.Contains(BleApi.Services.WattbikeAtom) || allServices.Contains(BleApi.Services.WattbikeAtomX);

        #endregion

        #region Connection

        /// <summary>
        /// Off disconnects and On retries the peripheral lookup and connection. The other listed
        /// states are ignored, and an unlisted value throws.
        /// </summary>
        private void BluetoothStateChangedEvent(IBleHwInterface sender, BleState state)
        {
            switch (state)
            {
                case BleState.Off:
                    Disconnect(PeripheralDisconnected);
                    break;
                case BleState.On:
                    if (peripheral == null) peripheral = GetPeripheral(DeviceInfo);
                    ConnectToPeripheralIfPossible();
                    break;
                case BleState.Unknown:
                case BleState.Unavailable:
                case BleState.Unauthorize:
                case BleState.Reseting:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        /// <summary>
        /// Connects only when a peripheral exists, the radio is on, the status is Disconnected and
        /// no channel failure is recorded. Setting Connecting before the call makes re-entrant
        /// calls skip; an UnauthorizedAccessException puts the status back to Disconnected.
        /// </summary>
        private void ConnectToPeripheralIfPossible()
        {
            if (peripheral == null) return;
            if (hwInterface.BleState.Equals(BleState.On) && ConnectionStatus == DeviceConnectionStatus.Disconnected && !OutOfChannelConnectFail)
            {
                ConnectionStatus = DeviceConnectionStatus.Connecting;
                try
                {
                    hwInterface.ConnectPeripheral(peripheral, PeripheralConnectedAction);
                }
                catch (UnauthorizedAccessException)
                {
                    ConnectionStatus = DeviceConnectionStatus.Disconnected;
                }
            }
        }

        /// <summary>
        /// Returns null when the radio is off, when the plugin finds nothing, or when the address
        /// is null or fails to parse. The disconnect handler is subscribed only when a peripheral
        /// is returned.
        /// </summary>
        private BlePeripheralInfo GetPeripheral(DeviceInfo info)
        {
            if (hwInterface.BleState != BleState.On) return null;
            try
            {
                var result = hwInterface.GetPeripheral(info.Address);
                if (result == null)
                {
                    log.Info(DeviceLogFormatter.Format(info, "Unable to get peripheral from native plugin"));
                }
                else
                {
                    hwInterface.PeripheralDisconnectedEvent += PeripheralDisconnected;
                }

                return result;
            }
            catch (ArgumentNullException e)
            {
                log.Error(e, DeviceLogFormatter.Format(info, "Unable to instantiate BleDevice: Null Address"));
            }
            catch (BlePeripheralInfoParseException e)
            {
                log.Error(e, DeviceLogFormatter.Format(info, $"Unable to instantiate BleDevice: {e.Message}"));
            }

            return null;
        }

        /// <summary>
        /// Called at the end of connection process
        /// </summary>
        private void PeripheralConnectedAction(IBleHwInterface hwInterface, BlePeripheralInfo sender, BleResponse response)
        {
            // On success the status stays Connecting, because Connected is set only later by
            // CheckAndSetConnectionStatus once the services are ready.
            if (response.IsSuccess)
            {
                ConnectionStatus = DeviceConnectionStatus.Connecting;
                hwInterface.DiscoverServices(peripheral, ServicesDiscoveredAction);
            }
            else
            {
                // Error code 11 is the case the code logs as running out of BLE channels. It sets
                // the flag that stops any further connect attempts.
                if (response.Error != null && response.Error.Code == 11)
                {
                    OutOfChannelConnectFail = true;
                    log.Warn(DeviceLogFormatter.Format(peripheral, "Connect failed: Out of BLE channels"));
                }
                else
                {
                    if (Debug)
                    {
                        log.Debug(DeviceLogFormatter.Format(peripheral, $"Connect failed: {response.Error}"));
                    }
                }

                ConnectionStatus = DeviceConnectionStatus.Disconnected;
                // Any other failure resets to Disconnected and retries straight away. After code
                // 11 this call returns without connecting, because the flag is set.
                ConnectToPeripheralIfPossible();
            }
        }

        private void PeripheralDisconnected(IBleHwInterface hwInterface, BlePeripheralInfo sender, BleResponse args)
        {
            // The hardware interface raises this event for every peripheral, so events for other
            // addresses are ignored.
            if (!sender.MatchAddress(peripheral.Address)) return;
            if (Debug)
            {
                log.Debug(DeviceLogFormatter.Format(peripheral, $"Disconnected: {args}"));
            }

            // Services and pending entries are discarded, but allServices is kept, so a reconnect
            // rebuilds the services from a fresh discovery while the vendor checks still work.
            ConnectionStatus = DeviceConnectionStatus.Disconnected;
            foreach (var service in services)
            {
                service.Release();
            }

            services.Clear();
            pendingServices.Clear();
            servicesCreated = false;

            ConnectToPeripheralIfPossible();
        }

        private void ServicesDiscoveredAction(IBleHwInterface hwInterface, BlePeripheralInfo sender, BleResponse<List<BleServiceInfo>> response)
        {
            // An empty service list counts as a failure. The resulting disconnect runs
            // PeripheralDisconnected, which tries to connect again.
            if (!response.IsSuccess || !response.Data.Any())
            {
                log.Warn(DeviceLogFormatter.Format(peripheral, $"Unable to discover services: {response}"));
                Disconnect(PeripheralDisconnected);
                return;
            }

            // Recorded before CreateServices because the cycling power and FTMS builders use
            // allServices to decide which Wattbike and Elite fixes to apply.
            allServices.UnionWith(response.Data.Select(service => service.Id));

            if (Debug)
            {
                log.Debug(DeviceLogFormatter.Format(peripheral,
                    $"Services discovered: {string.Join(",", response.Data.Select(info => info.Id.ToLogString()))}"));
            }

            CreateServices(response.Data);
        }

        #endregion

        #region Create Services

        /// <summary>
        /// Matches each discovered UUID to a service type; unmatched UUIDs leave service null, and
        /// AddService ignores them. Cycling power and FTMS are built later in
        /// characteristic-discovery callbacks, and CycleOps may be deferred. For example, with
        /// DeviceInfo, Battery and CyclingPower, the first two are added at once and CyclingPower
        /// sits in pendingServices until its callback runs.
        /// </summary>
        private void CreateServices(IReadOnlyCollection<BleServiceInfo> discoveredServices)
        {
            var list = discoveredServices.ToList();
            foreach (var serviceInfo in list)
            {
                BleService service = null;
                if (serviceInfo.MatchGuid(BleApi.Services.DeviceInfo))
                {
                    service = new DeviceInformationService(serviceInfo, hwInterface, ServiceStateChanged, ServiceCapabilitiesUpdated);
                }
                else if (serviceInfo.MatchGuid(BleApi.Services.Battery))
                {
                    service = new BatteryService(serviceInfo, hwInterface, ServiceStateChanged, ServiceCapabilitiesUpdated);
                }
                else if (serviceInfo.MatchGuid(BleApi.Services.HeartRate))
                {
                    service = new HeartRateService(serviceInfo, hwInterface, ServiceStateChanged, ServiceCapabilitiesUpdated);
                }
                else if (serviceInfo.MatchGuid(BleApi.Services.Csc))
                {
                    service = new CscService(serviceInfo, Settings, hwInterface, ServiceStateChanged, ServiceCapabilitiesUpdated);
                }
                else if (serviceInfo.MatchGuid(BleApi.Services.Rsc))
                {
                    service = new RscService(serviceInfo, Settings, hwInterface, ServiceStateChanged, ServiceCapabilitiesUpdated);
                }
                else if (serviceInfo.MatchGuid(BleApi.Services.CyclingPower))
                {
                    CreateCyclingPowerService(serviceInfo);
                }
                else if (serviceInfo.MatchGuid(BleApi.Services.CycleOps))
                {
                    service = CreateCycleOpsService(serviceInfo);
                }
                else if (serviceInfo.MatchGuid(BleApi.Services.FitnessMachine))
                {
                    CreateFtmsService(serviceInfo);
                }
                else if (serviceInfo.MatchGuid(BleApi.Services.EliteTrainers))
                {
                    service = new EliteService(serviceInfo, Settings, hwInterface, ServiceStateChanged, ServiceCapabilitiesUpdated);
                }
                else if (serviceInfo.MatchGuid(BleApi.Services.StagesConfiguration))
                {
                    service = new StagesService(serviceInfo, Settings, hwInterface, ServiceStateChanged, ServiceCapabilitiesUpdated);
                }
                else if (serviceInfo.MatchGuid(BleApi.Services.TacxFec))
                {
                    service = new TacxFecService(serviceInfo, Settings, hwInterface, ServiceStateChanged, ServiceCapabilitiesUpdated);
                }
                else if (serviceInfo.MatchGuid(BleApi.Services.LorvaVoSt))
                {
                    service = new LorvaVoService(serviceInfo, Settings, hwInterface, ServiceStateChanged, ServiceCapabilitiesUpdated);
                }
                else if (serviceInfo.MatchGuid(BleApi.Services.WattbikeAtom) || serviceInfo.MatchGuid(BleApi.Services.WattbikeAtomX))
                {
                    service = new WattbikeService(serviceInfo, Settings, hwInterface, ServiceStateChanged, ServiceCapabilitiesUpdated);
                }
                
                AddService(service);
            }

            // The status check runs only after every UUID has been handled, so it can block on the
            // pending entries added in the loop.
            servicesCreated = true;
            CheckAndSetConnectionStatus();
        }

        /// <summary>
        /// On a failed characteristic discovery, the entry is dropped from pendingServices so it
        /// cannot block Connected forever, and that service is simply not created.
        /// </summary>
        private bool CheckPendingServiceCharacteristicsResponse(BleServiceInfo serviceInfo, BleResponse bleResponse)
        {
            if (bleResponse.IsSuccess) return true;
            pendingServices.Remove(serviceInfo);
            CheckAndSetConnectionStatus();
            return false;
        }

        /// <summary>
        /// Characteristics are fetched before any service object exists, because the choice between
        /// the Allaria and standard cycling power classes depends on them.
        /// </summary>
        private void CreateCyclingPowerService(BleServiceInfo serviceInfo)
        {
            pendingServices.Add(serviceInfo);
            hwInterface.DiscoverCharacteristic(serviceInfo, (hw, info, bleResponse) =>
            {
                if (CheckPendingServiceCharacteristicsResponse(serviceInfo, bleResponse)) CreateCyclingPowerService(serviceInfo, bleResponse);
            });

        }

        private void CreateCyclingPowerService(
            BleServiceInfo serviceInfo,
            BleResponse<List<BleCharacteristicInfo>> response
            )
        {
            // These three fixes are always applied; the Wattbike and Elite fixes are added only
            // when the matching vendor UUID was discovered.
            FixType fixes = 
                    FixType.StrydMissingCrankRevolution |
                    FixType.V3BadCrankRevolutionData |
                    FixType.CyclingPowerFeature16BitResponse;
            if (IsWattbike()) fixes |= FixType.WattbikeEndian;
            if (IsElite()) fixes |= FixType.EliteDiretoXMissingCrankRevolution | FixType.EliteDiretoXMissingSecondByteFlagsData;

            BleService service;
            // The presence of the Allaria control point characteristic selects AllariaService over
            // CyclingPowerService.
            if (response.Data.Any(characteristicInfo => characteristicInfo.MatchGuid(BleApi.Characteristics.AllariaControlPoint)))
            {
                service = new AllariaService(serviceInfo, Settings, hwInterface, ServiceStateChanged, ServiceCapabilitiesUpdated, fixes);
            }
            else
            {
                service = new CyclingPowerService(serviceInfo, Settings, hwInterface, ServiceStateChanged, ServiceCapabilitiesUpdated, fixes);
            }

            // Hands the already fetched characteristic list to the new service and clears its
            // pending entry.
            AddService(service, response);
        }

        /// <summary>
        /// When a Device Information service exists, creation waits in pendingServices until a PnP
        /// ID arrives or is known to be unavailable. Without that service, it is built at once with
        /// an unknown product type.
        /// </summary>
        private BleService CreateCycleOpsService(BleServiceInfo serviceInfo)
        {
            if (allServices.Contains(BleApi.Services.DeviceInfo))
            {
                pendingServices.Add(serviceInfo);
                return null;
            }
            return new CycleOpsService(serviceInfo, Settings, hwInterface, ServiceStateChanged, ServiceCapabilitiesUpdated, ProductType.Unknown);
        }

        /// <summary>
        /// Same two-step pattern as cycling power: the service is pending until its characteristics
        /// are known.
        /// </summary>
        private void CreateFtmsService(BleServiceInfo serviceInfo)
        {
            pendingServices.Add(serviceInfo);
            hwInterface.DiscoverCharacteristic(serviceInfo, (hw, info, bleResponse) =>
            {
                if (CheckPendingServiceCharacteristicsResponse(serviceInfo, bleResponse)) CreateFtmsService(serviceInfo, bleResponse);
            });
        }

        private void CreateFtmsService(
            BleServiceInfo serviceInfo,
            BleResponse<List<BleCharacteristicInfo>> response
            )
        {
            BleService service;
            // A CycleOps system-weight characteristic selects CycleOpsFtmsService. Every other
            // FTMS service gets the 7-byte feature fix, plus the Wattbike fix when a Wattbike UUID
            // was seen.
            if (response.Data.Any(characteristicInfo =>
                    characteristicInfo.MatchGuid(BleApi.Characteristics.CycleOpsFtmsSystemWeight)))
            {
                service = new CycleOpsFtmsService(serviceInfo, Settings, hwInterface, ServiceStateChanged, ServiceCapabilitiesUpdated);
            }
            else
            {
                FixType fixes = FixType.FtmsFeature7ByteResponse;
                if (IsWattbike()) fixes |= FixType.WattbikeFeatureInconsistency;
                service = new FtmsService(serviceInfo, Settings, hwInterface,
                    ServiceStateChanged, ServiceCapabilitiesUpdated, fixes);
            }

            AddService(service, response);
        }

        #endregion

        #region Services and Characteristics

        /// <summary>
        /// Null arrives for unrecognised UUIDs and deferred CycleOps services and is ignored. From
        /// here on, readiness depends on the service's own state rather than on pendingServices.
        /// </summary>
        private void AddService(BleService service, BleResponse<List<BleCharacteristicInfo>> scanCharacteristicsResponse = null)
        {
            if (service == null)
            {
                return;
            }

            services.Add(service);
            AddListeners(service);
            pendingServices.Remove(service.ServiceInfo);
            service.DiscoverCharacteristics(scanCharacteristicsResponse);
        }

        /// <summary>
        /// The two UUID lists are checked independently, so HeartRate, Csc, Rsc and CyclingPower
        /// get both listeners, while vendor services such as Elite or Tacx get neither.
        /// </summary>
        private void AddListeners(BleService service)
        {
            if (listenCharacteristicsServices.Any(s => service.ServiceInfo.MatchGuid(s)))
            {
                service.CharacteristicChanged += BleServiceCharacteristicChanged;
            }

            if (listenSamplesServices.Any(s => service.ServiceInfo.MatchGuid(s)))
            {
                service.SampleChanged += BleServiceSampleChanged;
            }
        }

        /// <summary>
        /// Forwards a sample only when its sender is the top-ranked service currently holding a
        /// value for that attribute. Power reported by both a cycling power and an FTMS service
        /// therefore yields a single stream.
        /// </summary>
        private void BleServiceSampleChanged(object sender, TrainingSample sample)
        {
            if (sender is BleService service)
            {
                if (!service.MatchGuid(GetBestServiceForAttribute(sample.Type, true))) return;
                sampleChanged?.Call(this, sample);
            }
        }

        /// <summary>
        /// Copies hardware details into DeviceHwData. A manufacturer name rebuilds DeviceInfo,
        /// which only takes effect once Connected, and a PnP ID releases any deferred CycleOps
        /// service.
        /// </summary>
        private void BleServiceCharacteristicChanged(BleService service, BaseCharacteristicValue value)
        {
            switch (value)
            {
                case SensorLocationValue sensorLocationValue:
                    DeviceHwData.Location = CharacteristicEnumToString.ToString(sensorLocationValue.SensorLocation);
                    break;
                case BodySensorLocationValue bodySensorLocationValue:
                    DeviceHwData.Location = CharacteristicEnumToString.ToString(bodySensorLocationValue.SensorLocation);
                    break;
                case BatteryLevelValue batteryLevelValue:
                    DeviceHwData.Battery = batteryLevelValue.BatteryLevel;
                    break;
                case UTF8StringValue utf8StringValue:
                    if (BleApi.Characteristics.ManufactureNameString.Equals(utf8StringValue.Id))
                    {
                        DeviceHwData.Manufacturer = utf8StringValue.Value;
                        UpdateDeviceInfo();
                    }

                    else if (BleApi.Characteristics.ModelNumber.Equals(utf8StringValue.Id))
                    {
                        DeviceHwData.Model = utf8StringValue.Value;
                    }

                    else if (BleApi.Characteristics.SerialNumber.Equals(utf8StringValue.Id))
                    {
                        DeviceHwData.Serial = utf8StringValue.Value;
                    }

                    else if (BleApi.Characteristics.FirmwareRevision.Equals(utf8StringValue.Id))
                    {
                        DeviceHwData.FwRevision = utf8StringValue.Value;
                    }

                    else if (BleApi.Characteristics.HardwareRevision.Equals(utf8StringValue.Id))
                    {
                        DeviceHwData.HwRevision = utf8StringValue.Value;
                    }

                    else if (BleApi.Characteristics.SoftwareRevision.Equals(utf8StringValue.Id))
                    {
                        DeviceHwData.SwRevision = utf8StringValue.Value;
                    }

                    break;
                case PnPIdCharacteristicValue pnPIdCharacteristicValue:
                    DeviceHwData.PnPId = pnPIdCharacteristicValue.PnPId;
                    ProcessPendingCycleOpsService();
                    break;
            }
        }

        /// <summary>
        /// Runs on every service state change, and each one ends with a fresh connection status
        /// check.
        /// </summary>
        private void ServiceStateChanged(BleService service, ServiceState state)
        {
            switch (state)
            {
                case ServiceState.Failed:
                    // A failed service is removed. If it was Device Information, no PnP ID will
                    // come, so a deferred CycleOps service is built with an unknown product type.
                    services.Remove(service);
                    if (service.ServiceInfo.MatchGuid(BleApi.Services.DeviceInfo))
                    {
                        ProcessPendingCycleOpsService();
                    }
                    break;
                default:
                    if (service.ServiceInfo.MatchGuid(BleApi.Services.DeviceInfo))
                    {
                        // A Device Information service without a PnP ID characteristic will never
                        // deliver one, so the deferred CycleOps service is released now rather
                        // than waiting.
                        if (!service.Characteristics.Any(info => info.MatchGuid(BleApi.Characteristics.PnPId)))
                        {
                            ProcessPendingCycleOpsService();
                        }
                    }
                    break;
            }

            CheckAndSetConnectionStatus();
        }

        /// <summary>
        /// Connected needs the creation loop finished, nothing pending and no service still
        /// Preparing. The info update is forced because the status is not yet Connected at that
        /// point.
        /// </summary>
        private void CheckAndSetConnectionStatus()
        {
            if (!servicesCreated) return;
            if (pendingServices.Count > 0) return;
            if (services.Any(s => s.State.Equals(ServiceState.Preparing))) return;
            UpdateDeviceInfo(true);
            ConnectionStatus = DeviceConnectionStatus.Connected;
        }

        /// <summary>
        /// Marks the FTMS service as needing a training session start when the Elite and FTMS UUIDs
        /// were both discovered.
        /// </summary>
        private void CheckDeviceSpecials()
        {
            var ftms = GetService<FtmsService>(BleApi.Services.FitnessMachine);
            if (ftms != null && RequiresStartTrainingSession())
            {
                log.Info(DeviceLogFormatter.Format(peripheral, "RequiresStartTrainingSession: " + DeviceInfo.Manufacturer));
                ftms.RequiresStartTrainingSession = true;
            }
        }

        private T GetService<T>(Guid service) where T : BleService
        {
            // Returns the first service with that UUID cast to T, or null when none matches or the
            // match is a different type.
            return services.FirstOrDefault(s => s.ServiceInfo.MatchGuid(service)) as T;
        }

        #endregion

        #region Device Info

        /// <summary>
        /// Lists attributes that any service supports, whether or not it currently has a value.
        /// </summary>
        private IEnumerable<SydenorAttribute> GetAttributesFromBestServices()
        {
            return EnumUtils<SydenorAttribute>.GetValues().Where(attribute => GetBestServiceForAttribute(attribute, false) != null);
        }

        /// <summary>
        /// ORs together every source type with a supporting service. When both CyclingPower and
        /// CyclingSpeedToPower are present, speed-to-power is dropped; for example
        /// CyclingPower|CyclingSpeedToPower|HeartRate becomes CyclingPower|HeartRate.
        /// </summary>
        private DeviceSourceType GetSupportedSourceTypesFromServices()
        {
            var result = EnumUtils<DeviceSourceType>.GetValues()
                .Where(type => GetBestServiceForSourceType(type) != null).Aggregate(DeviceSourceType.None,
                    (current, s) => current | s);
            if (result.HasFlag(DeviceSourceType.CyclingPower | DeviceSourceType.CyclingSpeedToPower))
            {
                result &= ~DeviceSourceType.CyclingSpeedToPower;
            }
            return result;
        }

        private bool HasServiceForSourceType(DeviceSourceType type) => GetBestServiceForSourceType(type) != null;
        
        /// <summary>
        /// A service gaining capabilities rebuilds the advertised attributes and source types, but
        /// only once Connected.
        /// </summary>
        private void ServiceCapabilitiesUpdated(BleService service)
        {
            UpdateDeviceInfo();
        }

        #endregion

        #region Find service for task

        /// <summary>
        /// Keeps services supporting the command. For the control commands listed, it ranks them by
        /// the cycling or running priority table, which also drops services not named in it. Other
        /// commands keep set order, and any other sport profile throws for the control commands.
        /// </summary>
        private BleService GetBestServiceForCommand(CommandType command)
        {
            var availableServices = services.Where(service => service.SupportsCommands(command)).ToArray();
            switch (command)
            {
                case CommandType.SetTargetPower:
                case CommandType.SetSimParameters:
                case CommandType.SetTargetGear:
                case CommandType.GetCurrentGear:
                case CommandType.SupportGearing:
                case CommandType.SetCircumference:
                case CommandType.GetResistanceControlType:
                case CommandType.SetResistanceControlType:
                case CommandType.RequestFtmsControl:
                    switch (Settings.SportProfile)
                    {
                        case Backend.User.Settings.SportProfile.Cycling:
                            availableServices = OrderServicesByPriorities(availableServices, BleApiPriorities.BikeControllablePriorities);
                            break;
                        case Backend.User.Settings.SportProfile.Running:
                            availableServices = OrderServicesByPriorities(availableServices, BleApiPriorities.RunControllablePriorities);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    break;
            }
            return availableServices.FirstOrDefault();
        }

        /// <summary>
        /// With requireValidValue, services without a current value are skipped. Ranking applies
        /// only to the four attributes in the helper below.
        /// </summary>
        private BleService GetBestServiceForAttribute(SydenorAttribute attribute, bool requireValidValue)
        {
            var s = services.Where(service => service.SupportsAttribute(attribute));

            if (requireValidValue)
            {
                s = s.Where(s => s.CurrentValue(attribute) != null);
            }

            return OrderServicesByPriorities(s, attribute, Settings.SportProfile).FirstOrDefault();
        }

        private BleService GetBestServiceForSourceType(DeviceSourceType type)
        {
            return OrderServicesByPriorities(services.Where(service => service.SupportedSourceTypes.HasFlag(type)),
                BleApiPriorities.GetPrioritiesForSourceType(type)).FirstOrDefault();
        }

        /// <summary>
        /// Only power, speed, cadence and heart rate are ranked and filtered by the sport profile
        /// table; other attributes keep every supporting service in set order.
        /// </summary>
        private static IEnumerable<BleService> OrderServicesByPriorities(IEnumerable<BleService> availableServices, SydenorAttribute attribute, Backend.User.Settings.SportProfile sportProfile)
        {
            switch (attribute)
            {
                case SydenorAttribute.Power:
                case SydenorAttribute.Speed:
                case SydenorAttribute.Cadence:
                case SydenorAttribute.HeartRate:
                    availableServices = OrderServicesByPriorities(availableServices, BleApiPriorities.GetPrioritiesForAttribute(attribute, sportProfile));
                    break;
            }
            return availableServices;
        }

        /// <summary>
        /// Drops services whose UUID is not in the list and sorts the rest by list position. For
        /// example, priorities [A, B] with services {B, C} give [B].
        /// </summary>
        private static BleService[] OrderServicesByPriorities(IEnumerable<BleService> availableServices, Guid[] priorities)
        {
            return availableServices
                .Where(service => priorities.Contains(service.ServiceInfo.Id))
                .OrderBy(service => priorities.IndexOf(service.ServiceInfo.Id)).ToArray();
        }
        #endregion

        #region CycleOps

        /// <summary>
        /// Builds the deferred CycleOps service, taking its product type from the PnP ID when one
        /// was read and otherwise using Unknown. AddService removes the pending entry, so later
        /// calls return early.
        /// </summary>
        private void ProcessPendingCycleOpsService()
        {
            var info = pendingServices.FirstOrDefault(info => info.MatchGuid(BleApi.Services.CycleOps));
            if (info == null) return;
            CycleOpsService service;
            if (DeviceHwData.PnPId != null)
            {
                service = new CycleOpsService(info, Settings, hwInterface, ServiceStateChanged, ServiceCapabilitiesUpdated, CycleOpsProductTypeHelper.CreateFromProductPnpId(DeviceHwData.PnPId.Value));
            }
            else
            {
                service = new CycleOpsService(info, Settings, hwInterface, ServiceStateChanged, ServiceCapabilitiesUpdated, ProductType.Unknown);
            }
            AddService(service);
        }

        #endregion

        #region DeviceInfo

        private void UpdateDeviceInfo(bool forceUpdate = false)
        {
            // Outside Connected, only a forced call rebuilds the info. The existing name is kept,
            // and the manufacturer read from hardware wins over the stored one.
            if (ConnectionStatus != DeviceConnectionStatus.Connected && !forceUpdate) return;
            DeviceInfo = new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.BLE, peripheral)
                .Name(DeviceInfo.Name)
                .Manufacturer(DeviceHwData.Manufacturer ?? DeviceInfo.Manufacturer)
                .AddAttributes(GetAttributesFromBestServices())
                .AddSourceTypes(GetSupportedSourceTypesFromServices()).Build();
            // Runs after the rebuild so the Elite and FTMS check sees the current set of services.
            CheckDeviceSpecials();
        }

        #endregion
    }
}
