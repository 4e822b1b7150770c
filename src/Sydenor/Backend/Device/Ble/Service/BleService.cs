/*
 * Wraps one Bluetooth LE service for a device and gives a concrete subclass the shared plumbing.
 * Discovery runs through the hardware interface: on success the characteristic list is stored, the
 * subclass's CharacteristicsDiscovered hook runs, and CheckAndSetState asks the subclass's
 * CheckState whether the service can become Ready. Failed is a terminal state. Supported commands,
 * attributes and source types only grow. Command flags added before Ready wait in tempCommands and
 * are published on the Ready transition. Outgoing commands are tracked in a dictionary with at
 * most one pending entry per characteristic, and expired entries are cleared before each send
 * check. Notifications arrive on one shared read event and are routed to per-characteristic
 * callbacks that are registered after a successful subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Extensions;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Commands.Extensions;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Sample;
using Sydenor.UI.Device;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.Ble.Service
{
    /// <summary>
    /// Subclasses supply the discovery reaction, the readiness test and the
    /// command-to-characteristic mapping; everything else here is shared state and helpers built on
    /// the hardware interface.
    /// </summary>
    public abstract class BleService : IDeviceCommandProcessor
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        
        /// <summary>
        /// Debug output needs both the logger's debug level and the app setting; each debug message
        /// is guarded by this so formatting costs nothing otherwise.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugBleService;
        
        /// <summary>
        /// Pending commands keyed by the characteristic they were written to; AddCommand
        /// overwrites, so a characteristic holds at most one entry.
        /// </summary>
        private readonly Dictionary<BleCharacteristicInfo, CommandWrapper> commands = new Dictionary<BleCharacteristicInfo, CommandWrapper>();
        /// <summary>
        /// Holds only the latest sample per attribute; RecordValue overwrites it.
        /// </summary>
        private readonly Dictionary<SydenorAttribute, TrainingSample> values = new Dictionary<SydenorAttribute, TrainingSample>();
        private readonly HashSet<SydenorAttribute> supportedAttributes = new HashSet<SydenorAttribute>();
        /// <summary>
        /// Keyed by characteristic Id only, so CharacteristicReadMainCallback also compares the
        /// characteristic's service before dispatching.
        /// </summary>
        private readonly Dictionary<Guid, CharacteristicReadCallback> registeredCharacteristicReadEvents = new Dictionary<Guid, CharacteristicReadCallback>();
       
        private List<BleCharacteristicInfo> characteristics;
        /// <summary>
        /// Clock time of the last resistance write the hardware accepted; null until the first one,
        /// which forces NeedsSendResistance to return true.
        /// </summary>
        private TimeSpan? lastResistanceSend;

        private WeakEvent<EventHandler<TrainingSample>> sampleChanged;
        private WeakEvent<CharacteristicChanged> characteristicChanged;
        private ServiceState state;
        private readonly ServiceStateChanged serviceStateChanged;
        private readonly ServiceCapabilitiesUpdated serviceCapabilitiesUpdated;

        private readonly IBleHwInterface hwInterface;
        private CommandType supportedCommands = CommandType.None;
        /// <summary>
        /// Buffers command flags added before the service is Ready; the State setter copies them
        /// into SupportedCommands on the Ready transition.
        /// </summary>
        private CommandType tempCommands = CommandType.None;
        private readonly FixType fixesToApply = FixType.None;

        protected readonly IDeviceEnvironment settings;

        protected BleService(BleServiceInfo serviceInfo, IDeviceEnvironment settings, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged,
            ServiceCapabilitiesUpdated serviceCapabilitiesUpdated, FixType fixesToApply = FixType.None)
        {
            ServiceInfo = serviceInfo;
            this.settings = settings;
            this.hwInterface = hwInterface;
            // Both notification callbacks are invoked without null checks later, so a null one is
            // rejected here with an ArgumentException.
            this.serviceStateChanged = serviceStateChanged ?? throw new ArgumentException($"{nameof(serviceStateChanged)} cannot be null");
            this.serviceCapabilitiesUpdated = serviceCapabilitiesUpdated ?? throw new ArgumentException($"{nameof(serviceCapabilitiesUpdated)} cannot be null");

            this.fixesToApply = fixesToApply;

            // The hardware read event is shared, so every read on the interface reaches
            // CharacteristicReadMainCallback, which filters by Id and service.
            this.hwInterface.CharacteristicReadEvent += CharacteristicReadMainCallback;
        }

        /// <summary>
        /// With no argument, discovery is requested asynchronously from the hardware. A pre-scanned
        /// result is processed synchronously instead. Both paths end in
        /// CheckCharacteristicDiscoveredResponse.
        /// </summary>
        public void DiscoverCharacteristics(BleResponse<List<BleCharacteristicInfo>> scanCharacteristicsResponse = null)
        {
            if (scanCharacteristicsResponse == null)
            {
                hwInterface.DiscoverCharacteristic(ServiceInfo, CheckCharacteristicDiscoveredResponse);
            }
            else
            {
                CheckCharacteristicDiscoveredResponse(hwInterface, ServiceInfo, scanCharacteristicsResponse);
            }
        }

        /// <summary>
        /// Handlers are kept in a WeakEvent field rather than a plain delegate; Release removes all
        /// of them.
        /// </summary>
        public event EventHandler<TrainingSample> SampleChanged
        {
            add => sampleChanged += value;
            remove => sampleChanged -= value;
        }

        public event CharacteristicChanged CharacteristicChanged
        {
            add => characteristicChanged += value;
            remove => characteristicChanged -= value;
        }

        /// <summary>
        /// Assigning the current value does nothing and raises no notification.
        /// </summary>
        public ServiceState State
        {
            get => state;
            protected set
            {
                // Once Failed, every later assignment is ignored, including Ready from
                // CheckAndSetState.
                if (state == value || state == ServiceState.Failed)
                {
                    return;
                }

                state = value;
                switch (value)
                {
                    case ServiceState.Ready:
                        if (Debug)
                        {
                            log.Debug(DeviceLogFormatter.Format(ServiceInfo, "Service ready"));
                        }

                        // Publishes buffered command flags; because this runs before
                        // serviceStateChanged, listeners to the state change already see the
                        // commands. If tempCommands is None, HasFlag(None) is true and no
                        // capability update fires here.
                        SupportedCommands = tempCommands;
                        break;
                    case ServiceState.Failed:
                        log.Warn(DeviceLogFormatter.Format(ServiceInfo, "Service failed"));
                        break;
                }

                serviceStateChanged(this, state);
            }
        }

        /// <summary>
        /// Only grows: the setter ORs in new flags and never clears bits.
        /// </summary>
        public CommandType SupportedCommands
        {
            get => supportedCommands;
            private set
            {
                // HasFlag is true when all bits of value are already present. For example, with
                // A|B supported, setting A returns early, while setting C yields A|B|C and fires
                // serviceCapabilitiesUpdated.
                if (supportedCommands.HasFlag(value))
                {
                    return;
                }

                supportedCommands |= value;
                if (Debug)
                {
                    log.Debug(DeviceLogFormatter.Format(ServiceInfo, $"Supported commands changed: {supportedCommands}"));
                }

                serviceCapabilitiesUpdated(this);
            }
        }

        /// <summary>
        /// Before Ready, flags go to tempCommands so that capability listeners are not notified for
        /// a service that is not usable yet.
        /// </summary>
        protected void AddSupportedCommand(CommandType newCommands)
        {
            if (state == ServiceState.Ready)
            {
                SupportedCommands |= newCommands;
            }
            else
            {
                tempCommands |= newCommands;
            }

            // Sim parameter support also marks the service as a controllable cycling source,
            // without adding an attribute.
            if (newCommands.HasFlag(CommandType.SetSimParameters))
            {
                CheckAndAddCapabilities(SydenorAttribute.None, DeviceSourceType.CyclingControllable);
            }
        }

        public BleServiceInfo ServiceInfo { get; }
        public IReadOnlyList<BleCharacteristicInfo> Characteristics => characteristics;

        /// <summary>
        /// Drops pending commands without invoking their actions and detaches all sample and
        /// characteristic handlers.
        /// </summary>
        public virtual void Release()
        {
            commands.Clear();
            sampleChanged?.RemoveAllHandlers();
            characteristicChanged?.RemoveAllHandlers();
        }

        public bool SupportsCommands(CommandType flags)
        {
            // HasFlag needs every bit in flags, so a combined query passes only if all of its
            // commands are supported; None always returns true.
            return SupportedCommands.HasFlag(flags);
        }

        /// <summary>
        /// The base accepts nothing; subclasses override this, usually pairing
        /// CheckServiceCanSendCommand with a ProcessBasicCommand overload.
        /// </summary>
        public virtual bool SendCommand(Command command)
        {
            return false;
        }

        public bool SupportsAttribute(SydenorAttribute attribute)
        {
            return supportedAttributes.Contains(attribute);
        }

        public DeviceSourceType SupportedSourceTypes {get;private set;} = DeviceSourceType.None;
        /// <summary>
        /// After this span, NeedsSendResistance asks for a resend even when the value is unchanged.
        /// </summary>
        protected virtual TimeSpan PreventIdleTimeSpan => TimeSpan.FromSeconds(10);

        public TrainingSample CurrentValue(SydenorAttribute attribute)
        {
            // Returns the default value when no sample has been recorded for the attribute.
            return values.GetValueOrDefault(attribute);
        }

        public bool MatchGuid(BleService other)
        {
            // False when other or its ServiceInfo is null; otherwise the Id comparison is left to
            // BleServiceInfo.MatchGuid.
            return other?.ServiceInfo != null && ServiceInfo.MatchGuid(other.ServiceInfo.Id);
        }

        /// <summary>
        /// Called only after a successful, non-empty discovery, just before CheckAndSetState
        /// queries CheckState.
        /// </summary>
        protected abstract void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response);
        protected abstract bool CheckState();

        /// <summary>
        /// Merges an attribute and a source type into the advertised capabilities and notifies only
        /// when something changed and the service is Ready. SydenorAttribute.None skips the
        /// attribute part.
        /// </summary>
        protected void CheckAndAddCapabilities(SydenorAttribute attribute, DeviceSourceType type, bool warnMismatch = false)
        {
            bool writealbeAttributesUpdated = false;
            if (attribute != SydenorAttribute.None)
            {
                if (!SupportsAttribute(attribute))
                {
                    supportedAttributes.Add(attribute);

                    writealbeAttributesUpdated = true;
                    // The mismatch warning fires only the first time an attribute is added.
                    if (warnMismatch)
                    {
                        WarnFeatureVsDataMismatch(attribute);
                    }
                }
            }

            var sourceTypesBefore = SupportedSourceTypes;
            SupportedSourceTypes |= type;
            
            // Remove CyclingSpeedToPower if CyclingPower is present
            if (SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingPower | DeviceSourceType.CyclingSpeedToPower))
            {
                // For example, with CyclingSpeedToPower already present, adding CyclingPower
                // leaves only CyclingPower. Adding CyclingSpeedToPower while CyclingPower is
                // present sets and clears the bit, so nothing changes and no update fires.
                SupportedSourceTypes &= ~DeviceSourceType.CyclingSpeedToPower;
            }

            writealbeAttributesUpdated |= SupportedSourceTypes != sourceTypesBefore;
            if (writealbeAttributesUpdated)
            {
                TryTriggerCapabilitiesUpdated();
            }
        }

        /// <summary>
        /// An attribute that was never registered is logged once and then registered with no source
        /// type, so the sample is still stored and published.
        /// </summary>
        protected void RecordValue(SydenorAttribute type, double value)
        {
            if (!supportedAttributes.Contains(type))
            {
                log.Once(ServiceInfo, type, nameof(RecordValue))?.Warn(DeviceLogFormatter.Format(ServiceInfo, $"Attribute not registered: {type}"));
                CheckAndAddCapabilities(type, DeviceSourceType.None);
            }

            var sample = new TrainingSample(type, value, Clock.Now);

            values[type] = sample;

            // Raised for every recorded value, even when it equals the previous sample.
            sampleChanged?.Call(this, sample);
        }

        /// <summary>
        /// The creation time lets the wrapper decide later whether the command has expired. An
        /// existing entry on the same characteristic is replaced without its action being invoked.
        /// </summary>
        protected void AddCommand(BleCharacteristicInfo characteristic, Command command, BaseParams baseParams = null)
        {
            var commandWrapper = new CommandWrapper(command, Clock.Now, baseParams);
            commands[characteristic] = commandWrapper;
        }

        /// <summary>
        /// Returns null for a null characteristic or when no matching pending entry exists;
        /// otherwise it removes and returns the characteristic's entry.
        /// </summary>
        protected CommandWrapper GetAndRemoveCommand(BleCharacteristicInfo characteristic, CommandType commandType)
        {
            if (characteristic == null)
            {
                return null;
            }

            if (!ContainsCommand(characteristic, commandType))
            {
                return null;
            }

            return RemoveCommandInternal(characteristic);
        }

        protected CommandWrapper GetAndRemoveCommand(BleCharacteristicInfo characteristic)
        {
            if (characteristic == null)
            {
                return null;
            }

            if (!ContainsCommand(characteristic))
            {
                return null;
            }

            return RemoveCommandInternal(characteristic);
        }

        /// <summary>
        /// Returns the characteristic to write the command to, or null when the command cannot be
        /// sent now. The reason is only logged, and the command's action is not invoked here.
        /// </summary>
        protected BleCharacteristicInfo CheckServiceCanSendCommand(Command command)
        {
            var commandType = command.Type;
            
            // Clearing expired entries first keeps stale commands from blocking the type and
            // characteristic checks below.
            InvalidateCommands();

            if (State != ServiceState.Ready)
            {
                log.Warn(DeviceLogFormatter.Format(ServiceInfo, $"Unable to send command: {commandType}." + $" Service not ready. Service state: {State}"));
                return null;
            }

            if (!SupportsCommands(commandType))
            {
                log.Warn(DeviceLogFormatter.Format(ServiceInfo, $"Unable to send command: {commandType}." + " Command not supported. Supported commands: " + SupportedCommands.ToLogString()));
                return null;
            }

            // Only one pending command of each type is allowed across the whole service.
            if (ContainsCommand(commandType))
            {
                if (Debug)
                {
                    log.Debug(DeviceLogFormatter.Format(ServiceInfo, $"Unable to send command: {commandType}. " + "Command of this type is being sent right now."));
                }

                return null;
            }

            var characteristic = GetCharacteristicForCommandType(commandType);
            if (characteristic == null)
            {
                log.Warn(DeviceLogFormatter.Format(ServiceInfo, $"Unable to send command: {commandType}. " + "No matching characteristic."));
                return null;
            }

            // Different command types that map to the same characteristic still cannot overlap,
            // because the pending dictionary has one slot per characteristic.
            if (ContainsCommand(characteristic))
            {
                if (Debug)
                {
                    log.Debug(DeviceLogFormatter.Format(ServiceInfo, $"Unable to send command: {commandType}. " + "Other command is being sent on this characteristic right now. Characteristic: " +
                                                    DeviceLogFormatter.ToLogString(characteristic)));
                }

                return null;
            }

            return characteristic;
        }

        /// <summary>
        /// Capability changes made before Ready are not announced here; the Ready transition
        /// publishes buffered commands instead.
        /// </summary>
        private void TryTriggerCapabilitiesUpdated()
        {
            if (state == ServiceState.Ready)
            {
                serviceCapabilitiesUpdated(this);
            }
        }

        protected abstract BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type);

        private bool ContainsCommand(CommandType commandType)
        {
            return commands.Values.Any(c => c.Command.Type == commandType);
        }

        private bool ContainsCommand(BleCharacteristicInfo characteristic, CommandType commandType)
        {
            // True when the characteristic has an entry and any pending entry, on whichever
            // characteristic, has the given type.
            return commands.ContainsKey(characteristic) && commands.Values.Any(c => c.Command.Type == commandType);
        }

        private bool ContainsCommand(BleCharacteristicInfo characteristic)
        {
            return commands.ContainsKey(characteristic);
        }

        /// <summary>
        /// One-shot read: the callback goes straight to the hardware and bypasses the registered
        /// notification map.
        /// </summary>
        protected void ReadCharacteristic(BleCharacteristicInfo characteristic, CharacteristicReadCallback callback)
        {
            hwInterface.ReadCharacteristic(characteristic, callback);
        }

        /// <summary>
        /// On failure, a required subscription moves the service to Failed, while an optional one
        /// is only logged. On success, readCallback replaces any earlier one for this Id, and it is
        /// registered only after confirmation, so earlier notifications are not dispatched.
        /// </summary>
        protected void SubscribeCharacteristic(BleCharacteristicInfo characteristic, CharacteristicNotificationEnabledCallback notificationEnabledCallback, CharacteristicReadCallback readCallback, bool required = true)
        {
            hwInterface.SubscribeCharacteristic(characteristic, (hw, info, response) =>
            {
                if (!CheckCharacteristicSubscribedResponse(characteristic, response))
                {
                    if (required)
                    {
                        State = ServiceState.Failed;
                    }

                    return;
                }

                if (readCallback != null)
                {
                    registeredCharacteristicReadEvents[characteristic.Id] = readCallback;
                }

                notificationEnabledCallback?.Invoke(hw, info, response);
            });
        }

        private void CharacteristicReadMainCallback(IBleHwInterface hw, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // The service check is needed because the Id map is per service but the hardware event
            // carries reads for every service.
            if (registeredCharacteristicReadEvents.ContainsKey(characteristic.Id) && characteristic.Service.Equals(ServiceInfo))
            {
                registeredCharacteristicReadEvents[characteristic.Id](hw, characteristic, response);
            }
        }

        /// <summary>
        /// Returns whether the hardware accepted the write. On a failed write response, the
        /// characteristic's pending command is removed and its action gets the mapped error, and
        /// callback is not invoked.
        /// </summary>
        protected bool WriteCharacteristic(BleCharacteristicInfo characteristic, byte[] data, BleCharacteristicWriteType writeType, CharacteristicWroteCallback callback = null)
        {
            if (Debug)
            {
                log.Debug(DeviceLogFormatter.Format(characteristic, "Write: " + data.ToHexString()));
            }

            return hwInterface.WriteCharacteristic(characteristic, data, writeType, (hw, info, response) =>
            {
                if (!CheckCharacteristicWroteResponse(characteristic, response, true))
                {
                    return;
                }

                callback?.Invoke(hw, info, response);
            });
        }
        
        /// <summary>
        /// Response checking and command cleanup are left to the caller's callback.
        /// </summary>
        protected bool WriteCharacteristicRaw(BleCharacteristicInfo characteristic, byte[] data, BleCharacteristicWriteType writeType, CharacteristicWroteCallback callback = null)
        {
            if (Debug)
            {
                log.Debug(DeviceLogFormatter.Format(characteristic, "Write raw: " + data.ToHexString()));
            }

            return hwInterface.WriteCharacteristic(characteristic, data, writeType, callback);
        }

        /// <summary>
        /// After this, notifications for the characteristic are ignored by
        /// CharacteristicReadMainCallback.
        /// </summary>
        protected void UnregisterCharacteristicReadEvent(BleCharacteristicInfo characteristic)
        {
            registeredCharacteristicReadEvents.Remove(characteristic.Id);
        }

        private void CheckCharacteristicDiscoveredResponse(IBleHwInterface hwInterface, BleServiceInfo service, BleResponse<List<BleCharacteristicInfo>> response)
        {
            // Responses for any other service are ignored.
            if (!Equals(service, ServiceInfo))
            {
                return;
            }

            if (!response.IsSuccess)
            {
                log.Once(service, response.Error)?.Warn(DeviceLogFormatter.Format(service, $"Characteristics discovery failed: {response.Error}"));
                State = ServiceState.Failed;
                return;
            }

            // An empty list is treated like a failed discovery, since no command or notification
            // could be mapped.
            if (response.Data.IsNullOrEmpty())
            {
                log.Once(service)?.Warn(DeviceLogFormatter.Format(service, "Characteristics discovery failed: Null or empty data"));
                State = ServiceState.Failed;
                return;
            }

            characteristics = response.Data;
            if (Debug)
            {
                log.Debug(DeviceLogFormatter.Format(service, "Characteristics discovered: " + string.Join(", ", response.Data.Select(info => DeviceLogFormatter.ToLogString(info)))));
            }

            CharacteristicsDiscovered(response);
            CheckAndSetState();
        }

        /// <summary>
        /// Order of checks: a transport error maps directly to a response code; otherwise
        /// configured fixes are applied, the value is parsed, an ArgumentException from parsing
        /// yields UnexpectedResult, and finally the parsed value's own code is returned. value
        /// stays null on the first two failure paths.
        /// </summary>
        protected CommandResponseCode CheckCharacteristicResponse<TResponseValue>(BleCharacteristicInfo characteristic, BleResponse<byte[]> response, Func<BleCharacteristicInfo, BleResponse<byte[]>, TResponseValue> valueCreator, out TResponseValue value)
            where TResponseValue : BaseCharacteristicValue
        {
            value = null;
            if (Debug)
            {
                log.Debug(DeviceLogFormatter.Format(characteristic, "Read: " + response.Data?.ToHexString()));
            }

            if (!response.IsSuccess)
            {
                if (Debug)
                {
                    log.Debug(DeviceLogFormatter.Format(characteristic, $"Read failed: {response.Error}"));
                }

                return response.Error.ToDeviceCommandResponseType();
            }

            try
            {
                // Fixes run before parsing so valueCreator sees the corrected response.
                BleServiceFix.Fix(fixesToApply, characteristic, response);
                value = valueCreator(characteristic, response);
            }
            catch (ArgumentException ex)
            {
                log.WarnOncePerAppOrDebug(ex, Debug, () => DeviceLogFormatter.Format(characteristic, $"Read failed: {CommandResponseCode.UnexpectedResult}, " + response.Data.ToHexString()), characteristic, response.Data.ToHexString());
                return CommandResponseCode.UnexpectedResult;
            }

            // A parsed value can still report failure; value is returned non-null in that case.
            var result = value.ToDeviceCommandResponseCode();
            if (result != CommandResponseCode.Success)
            {
                log.WarnOncePerAppOrDebug(null, Debug, () => DeviceLogFormatter.Format(characteristic, $"Response code indicate failure: {result}, " + "data: " + response.Data.ToHexString()), characteristic, response.Data.ToHexString());
            }

            return result;
        }

        private static bool CheckCharacteristicSubscribedResponse(BleCharacteristicInfo characteristic, BleResponse response)
        {
            if (response.IsSuccess)
            {
                if (Debug)
                {
                    log.Debug(DeviceLogFormatter.Format(characteristic, "Subscribed"));
                }
            }
            else
            {
                log.Warn(DeviceLogFormatter.Format(characteristic, $"Subscription failed: {response.Error}"));
            }

            return response.IsSuccess;
        }

        /// <summary>
        /// Set invokeCommandActionOnFailure to fail the pending command on this characteristic as
        /// well; WriteCharacteristic always does so.
        /// </summary>
        protected bool CheckCharacteristicWroteResponse(BleCharacteristicInfo characteristic, BleResponse<BleCharacteristicWriteType> response, bool invokeCommandActionOnFailure = false)
        {
            if (response.IsSuccess)
            {
                if (Debug)
                {
                    log.Debug(DeviceLogFormatter.Format(characteristic, "Characteristic written"));
                }
            }
            else
            {
                log.WarnOnceOrDebug(null, Debug, () => DeviceLogFormatter.Format(characteristic, $"Characteristic write failed: {response.Error}"), this, characteristic, "CharacteristicWriteFailed");

                if (invokeCommandActionOnFailure)
                {
                    // GetAndRemoveCommand may return null when nothing is pending; InvokeError
                    // tolerates that.
                    InvokeError(GetAndRemoveCommand(characteristic), response.Error.ToDeviceCommandResponseType());
                }
            }

            return response.IsSuccess;
        }

        protected void InvokeCharacteristicChanged(BaseCharacteristicValue value)
        {
            characteristicChanged?.Call(this, value);
        }

        /// <summary>
        /// A null wrapper is ignored.
        /// </summary>
        protected static void InvokeError(CommandWrapper command, CommandResponseCode responseCode)
        {
            command?.Command.InvokeAction(responseCode);
        }

        /// <summary>
        /// The command is registered before sending so that the send checks and response handlers
        /// can find it. If sendFunction returns false, the entry stays until it expires or is
        /// removed.
        /// </summary>
        protected bool ProcessBasicCommand(Command command, BleCharacteristicInfo characteristic, Func<BleCharacteristicInfo, bool> sendFunction)
        {
            AddCommand(characteristic, command);
            return sendFunction(characteristic);
        }

        protected bool ProcessBasicCommand<TBaseParam>(Command command, BleCharacteristicInfo characteristic, Func<TBaseParam> createParamFunction, 
            Func<Command, BleCharacteristicInfo, TBaseParam, bool> sendFunction)
            where TBaseParam : BaseParams
        {
            // The parameters are stored with the command so response handling can read what was
            // sent.
            var baseParam = createParamFunction();
            AddCommand(characteristic, command, baseParam);
            return sendFunction(command, characteristic, baseParam);
        }

        protected bool ProcessBasicCommand<TCommandParam, TBaseParam>(Command command, BleCharacteristicInfo characteristic, Func<TCommandParam, TBaseParam> createParamFunction,
            Func<Command, BleCharacteristicInfo, TBaseParam, bool> sendFunction)
            where TBaseParam : BaseParams
        {
            // On a parameter type mismatch, nothing is registered or sent, the command's action is
            // not invoked, and false is returned.
            if (command.GetTypedParam(out TCommandParam param))
            {
                var baseParam = createParamFunction(param);
                AddCommand(characteristic, command, baseParam);
                return sendFunction(command, characteristic, baseParam);
            }

            WarnCommandParamMismatch(command, typeof(TCommandParam));
            return false;
        }

        /// <summary>
        /// CheckState is not queried once Ready. A true result while Failed has no effect because
        /// the State setter ignores it.
        /// </summary>
        protected void CheckAndSetState()
        {
            if (State != ServiceState.Ready && CheckState())
            {
                State = ServiceState.Ready;
            }
        }
        
        /// <summary>
        /// True when there is no current value, nothing has been sent yet, the last send is older
        /// than PreventIdleTimeSpan, or the values differ by Equals. For example, with an equal
        /// value sent 4 seconds ago it returns false; after 11 seconds it returns true.
        /// </summary>
        protected bool NeedsSendResistance<T>(T actual, T newValue) where T : class
        {
            return actual == null || !lastResistanceSend.HasValue 
                                  || Clock.Now - lastResistanceSend.Value > PreventIdleTimeSpan 
                                  || !Equals(actual, newValue);
        }
        
        protected bool WriteControlResistance(BleCharacteristicInfo characteristic, byte[] packetData, CharacteristicWroteCallback callback = null)
        {
            bool calleed = WriteCharacteristic(characteristic, packetData, BleCharacteristicWriteType.WriteWithResponse, callback);
            if (calleed)
            {
                // The timestamp records when the write was issued, not when it was confirmed.
                lastResistanceSend = Clock.Now;
            }

            return calleed;
        }

        protected void WarnCommandParamMismatch(Command command, Type expectedParamType)
        {
            // Logged once per app for each service, command type and expected type combination.
            log.OncePerApp(ServiceInfo, command.Type, expectedParamType, "mismatch")?.Warn(DeviceLogFormatter.Format(ServiceInfo, $"Command parameter mismatch: {command.Type} " +
                $"expected {expectedParamType} got {command.Parameters.GetType()}"));
        }

        private void WarnFeatureVsDataMismatch(SydenorAttribute attribute)
        {
            log.OncePerApp(ServiceInfo, attribute, "mismatch")?.Warn(DeviceLogFormatter.Format(ServiceInfo, $"Attribute mismatch between Feature and Measurement: {attribute}"));
        }

        /// <summary>
        /// Callers check the key first; the indexer would throw for a missing characteristic.
        /// </summary>
        private CommandWrapper RemoveCommandInternal(BleCharacteristicInfo characteristic)
        {
            var commandResult = commands[characteristic];
            commands.Remove(characteristic);
            return commandResult;
        }

        private void InvalidateCommands()
        {
            var commandsToRemove = new List<BleCharacteristicInfo>();
            // Removal is deferred to a list because the dictionary cannot be modified while it is
            // being enumerated.
            foreach (var item in commands.Where(item => item.Value.CheckInvalidateAndInvoke()))
            {
                if (Debug)
                {
                    log.Debug(DeviceLogFormatter.Format(item.Key, $"Command expired: {item.Value.Command.Type}"));
                }

                commandsToRemove.Add(item.Key);
            }

            commandsToRemove.ForEach(ch => commands.Remove(ch));
        }

        /// <summary>
        /// The success action runs even when no matching pending entry was found to remove.
        /// </summary>
        protected void RemoveAndInvokeCommandSuccess(Command command, BleCharacteristicInfo characteristic)
        {
            GetAndRemoveCommand(characteristic, command.Type);
            command.InvokeSuccessAction();
        }
        
        protected void RemoveAndInvokeCommandSuccess<TParamType>(Command command, BleCharacteristicInfo characteristic, TParamType response)
        {
            GetAndRemoveCommand(characteristic, command.Type);
            command.InvokeSuccessAction(response);
        }
    }
}
