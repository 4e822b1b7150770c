/*
 * Drives a trainer through its FEC-over-BLE service. Once the write and read characteristics are
 * found, it subscribes to reads and requests the capabilities page. Capability detection ends when
 * that page arrives, when the request write fails, or when a five-second watchdog expires.
 * Incoming pages record heart rate, speed, power and cadence, and command status pages update a
 * local mirror of what the trainer last accepted. Outgoing power and simulation commands are
 * compared with that mirror, and user configuration is pushed before any command whenever it
 * differs. Accepting a power target clears the simulation mirror and the reverse also holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Device.Tacx;
using Sydenor.Backend.Settings;
using Sydenor.UI.Device;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.Ble.Tacx
{
    public class TacxFecService : BleService
    {
        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// Debug logging needs both the logger's debug level and the Tacx-specific application
        /// setting.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugBleTacx;
        /// <summary>
        /// This is the minimum time between two user configuration sends. It is measured from the
        /// start of the last attempt, not from its confirmation.
        /// </summary>
        private readonly TimeSpan commandResendMinGap = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Set to true once capabilities are known or given up on. CheckState returns this flag, so
        /// the service state waits on detection.
        /// </summary>
        private bool capabilitiesRead;
        private BleCharacteristicInfo tacxFecWriteCharacteristic;

        /// <summary>
        /// These three fields mirror the values the trainer is believed to hold. They are updated
        /// from write responses and command status pages, and null means not known to be set.
        /// </summary>
        private UserConfigurationParams userConfigurationOnDevice;
        private PowerParams targetPowerOnDevice;
        private ComposedParams<TrackParams, WindParams> targetSimParamsOnDevice;

        /// <summary>
        /// Clock time of the last user configuration send, used by NeedSendUserConfigurationParams
        /// to throttle resends.
        /// </summary>
        private TimeSpan? lastUserConfigurationParamsSend;

        /// <summary>
        /// One-shot timer armed after the capabilities request. It is null when not armed or
        /// already disposed.
        /// </summary>
        System.Threading.Timer capabilitiesReadWatchdog = null;

        public TacxFecService(
            BleServiceInfo serviceInfo,
            IDeviceEnvironment settings,
            IBleHwInterface hwInterface,
            ServiceStateChanged serviceStateChanged,
            ServiceCapabilitiesUpdated serviceCapabilitiesUpdated
        ) : base(
            serviceInfo,
            settings,
            hwInterface,
            serviceStateChanged,
            serviceCapabilitiesUpdated,
            FixType.None
        )
        {
        }

        #region ServiceState

        public override void Release()
        {
            // Disposing the watchdog here stops a pending five-second timeout from marking
            // capabilities read on a released service.
            base.Release();
            DisposeWatchdog();
        }

        #endregion

        #region Commands

        public override bool SendCommand(Command command)
        {
            BleCharacteristicInfo characteristic = CheckServiceCanSendCommand(command);
            if (characteristic == null)
            {
                return false;
            }

            // User configuration takes priority over every incoming command type. The
            // configuration is sent in place of the command. Its write callback fetches the
            // pending command of the same type and passes it back through SendCommand, by which
            // time the mirror matches.
            if (NeedSendUserConfigurationParams())
            {
                return ProcessBasicCommand(
                    command,
                    characteristic,
                    CreateUserConfigurationParams, SendUserConfigurationParams
                );
            }

            switch (command.Type)
            {
                case CommandType.SetTargetPower:
                    return ProcessBasicCommand(
                        command,
                        characteristic,
                        (int power) => new PowerParams(power), SendTargetPower
                    );
                // Track and wind parameters are both built from the same SimModeParameters and
                // settings, then combined. SendSimParams writes the two halves in separate steps.
                case CommandType.SetSimParameters:
                    return ProcessBasicCommand(
                        command,
                        characteristic,
                        (SimModeParameters simParams) => new ComposedParams<TrackParams, WindParams>(
                            new TrackParams(simParams, settings), 
                            new WindParams(simParams, settings)
                        ), SendSimParams
                    );
                default:
                    return base.SendCommand(command);
            }
        }

        #endregion

        /// <summary>
        /// Only target power and simulation commands map to the FEC write characteristic. Every
        /// other type yields null.
        /// </summary>
        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            switch (type)
            {
                case CommandType.SetTargetPower:
                case CommandType.SetSimParameters:
                    return tacxFecWriteCharacteristic;
                default:
                    return default;
            }
        }

        /// <summary>
        /// Both characteristics are required. Missing either one marks the service Failed and stops
        /// setup before any subscription. The read subscription is what later triggers the
        /// capabilities request.
        /// </summary>
        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            tacxFecWriteCharacteristic =
                response.Data.FirstOrDefault(ch => ch.MatchGuid(BleApi.Characteristics.TacxFecWrite));
            if (tacxFecWriteCharacteristic == null)
            {
                if (Debug)
                {
                    log.Debug(DeviceLogFormatter.Format(ServiceInfo, "Missing required TACX FEC write characteristics"));
                }

                State = ServiceState.Failed;
                return;
            }

            var tacxFecReadCharacteristic = response.Data.FirstOrDefault(ch => ch.MatchGuid(BleApi.Characteristics.TacxFecRead));
            if (tacxFecReadCharacteristic == null)
            {
                if (Debug)
                {
                    log.Debug(DeviceLogFormatter.Format(ServiceInfo, "Missing required TACX FEC read characteristics"));
                }

                State = ServiceState.Failed;
                return;
            }

            SubscribeCharacteristic(
                tacxFecReadCharacteristic,
                TacxFecReadCharacteristicSubscribed, TacxFecReadCharacteristicRead, required: true
            );
        }

        protected override bool CheckState() => capabilitiesRead;

        /// <summary>
        /// Writes target power only when NeedsSendResistance reports a difference from the mirrored
        /// power. On write response, it records the power, clears the simulation mirror and
        /// completes the command. Otherwise it completes at once with the current mirror, so a
        /// repeated 200 W request causes no write.
        /// </summary>
        private bool SendTargetPower(Command command, BleCharacteristicInfo characteristic, PowerParams powerParams)
        {
            if (NeedsSendResistance(targetPowerOnDevice, powerParams))
            {
                return WriteControlResistance(
                    characteristic,
                    TacxFactory.SetPowerPacket(powerParams),
                    (hw, info, response) =>
                    {
                        targetPowerOnDevice = powerParams;
                        targetSimParamsOnDevice = null;
                        GetAndRemoveCommand(characteristic, command.Type);
                        command.InvokeSuccessAction(targetPowerOnDevice?.Power);
                    }
                );
            }

            GetAndRemoveCommand(characteristic, command.Type);
            command.InvokeSuccessAction(targetPowerOnDevice?.Power);
            return true;
        }

        /// <summary>
        /// Built fresh from current settings on each call, so a changed setting shows up as
        /// inequality with userConfigurationOnDevice.
        /// </summary>
        private UserConfigurationParams CreateUserConfigurationParams() => new UserConfigurationParams(settings);

        private bool SendUserConfigurationParams(Command command, BleCharacteristicInfo characteristic, UserConfigurationParams userConfigurationParams)
        {
            byte[] packet = TacxFactory.SetUserConfigurationPacket(userConfigurationParams);
            if (Debug)
            {
                log.Debug(
                    DeviceLogFormatter.Format(characteristic, "Sending user configuration: " + packet.ToHexString())
                );
            }

            // The timestamp is taken before the write, so the two-second throttle applies even if
            // no response ever arrives.
            lastUserConfigurationParamsSend = Clock.Now;
            return WriteCharacteristic(
                characteristic,
                packet,
                BleCharacteristicWriteType.WriteWithResponse,
                (hw, info, response) =>
                {
                    // The confirmed configuration becomes the mirror. The power and simulation
                    // mirrors are cleared so the re-dispatched command is not compared against
                    // targets that predate the new configuration.
                    userConfigurationOnDevice = userConfigurationParams;
                    targetPowerOnDevice = null;
                    targetSimParamsOnDevice = null;

                    CommandWrapper waitingCommand = GetAndRemoveCommand(characteristic, command.Type);
                    SendCommand(waitingCommand?.Command);
                }
            );
        }

        /// <summary>
        /// Sends slope and wind as separate writes, at most one per call. Each write's response
        /// updates its half of the mirror and re-enters this method with the same parameters, and
        /// the next pass skips any half that now matches. For example, a changed slope with
        /// unchanged wind gives one slope write, then the re-entry completes the command.
        /// </summary>
        private bool SendSimParams(Command command, BleCharacteristicInfo characteristic, ComposedParams<TrackParams, WindParams> simModeParams)
        {
            TrackParams slopeParams = simModeParams.Param1;
            WindParams windParams = simModeParams.Param2;

            if (NeedsSendResistance(targetSimParamsOnDevice?.Param1, slopeParams))
            {
                byte[] packet = TacxFactory.SetSlopePacket(slopeParams);
                if (Debug)
                {
                    log.Debug(
                        DeviceLogFormatter.Format(characteristic, "Sending slope params: " + packet.ToHexString())
                    );
                }

                return WriteControlResistance(
                    characteristic,
                    packet,
                    (hw, info, response) =>
                    {
                        targetPowerOnDevice = null;
                        targetSimParamsOnDevice = new ComposedParams<TrackParams, WindParams>(slopeParams, targetSimParamsOnDevice?.Param2);

                        SendSimParams(command, characteristic, simModeParams);
                    }
                );
            }

            // Reached only once the slope half needs no send, so this checks the wind half alone.
            if (NeedsSendResistance(targetSimParamsOnDevice.Param2, windParams))
            {
                byte[] packet = TacxFactory.SetWindPacket(windParams);
                if (Debug)
                {
                    log.Debug(
                        DeviceLogFormatter.Format(characteristic, "Sending simulation params: " + packet.ToHexString())
                    );
                }

                return WriteControlResistance(
                    characteristic,
                    packet,
                    (hw, info, response) =>
                    {
                        targetPowerOnDevice = null;
                        targetSimParamsOnDevice = new ComposedParams<TrackParams, WindParams>(targetSimParamsOnDevice?.Param1, windParams);

                        SendSimParams(command, characteristic, simModeParams);
                    }
                );
            }

            // Neither half needs sending, so the command completes with the mirrored slope and
            // wind coefficient rather than the requested ones.
            RemoveAndInvokeCommandSuccess(
                command, 
                characteristic,
                new SimModeParameters(targetSimParamsOnDevice.Param1.Slope, targetSimParamsOnDevice.Param2.Cw)
            );

            return true;
        }

        /// <summary>
        /// Returns false within two seconds of the last send, whatever its outcome. After that, it
        /// returns true whenever the settings-derived parameters differ from the confirmed mirror.
        /// Example: a send at 10 s goes unconfirmed. A command at 11 s then proceeds normally,
        /// while one at 12.5 s triggers another configuration send.
        /// </summary>
        private bool NeedSendUserConfigurationParams()
        {
            if (lastUserConfigurationParamsSend != null && Clock.Now - lastUserConfigurationParamsSend < commandResendMinGap) return false;

            return !CreateUserConfigurationParams().Equals(userConfigurationOnDevice);
        }

        /// <summary>
        /// Runs after the read subscription succeeds and requests the FE capabilities page. An
        /// accepted write arms a one-shot five-second watchdog, with an infinite period so it fires
        /// once. A rejected write ends detection at once.
        /// </summary>
        void TacxFecReadCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
        {
            if (WriteCharacteristicRaw(
                    tacxFecWriteCharacteristic,
                    TacxFactory.RequestPagePacket(FePage.FeCapabilitiesPage0X36),
                    BleCharacteristicWriteType.WriteWithResponse,
                    RequestCapabilitiesCallback
                ))
            {
                this.capabilitiesReadWatchdog = new System.Threading.Timer(new Sydenor.Backend.Utils.Threading.UITimerCallbackMonitor((object o) =>
                {
                    // A timer callback that runs after DisposeWatchdog has cleared the field does
                    // nothing.
                    if (this.capabilitiesReadWatchdog == null) return;

                    TacxFecCapabilitiesFailed("Read timer elapsed");
                }), null, TimeSpan.FromSeconds(5), System.Threading.Timeout.InfiniteTimeSpan);

            }
            else
            {
                TacxFecCapabilitiesFailed("Send command failed");
            }
        }

        private void RequestCapabilitiesCallback(IBleHwInterface hw, BleCharacteristicInfo info, BleResponse<BleCharacteristicWriteType> bleResponse)
        {
            // A failed write response ends the wait for the capabilities page.
            if (!CheckCharacteristicWroteResponse(info, bleResponse))
            {
                TacxFecCapabilitiesFailed(bleResponse.Error.ToString());
            }
        }

        /// <summary>
        /// Failure still ends capability detection and registers both target power and simulation.
        /// Both command types are therefore offered even without a capabilities page.
        /// </summary>
        private void TacxFecCapabilitiesFailed(string errorMessage)
        {
            log.Warn(
                DeviceLogFormatter.Format(ServiceInfo, "Read capabilities failed: " + errorMessage)
            );

            SetCapabilitiesRead(CommandType.SetTargetPower | CommandType.SetSimParameters);
        }

        /// <summary>
        /// Parses each notification, publishes it through InvokeCharacteristicChanged, then
        /// dispatches on page type. A non-success parse result returns before either step.
        /// </summary>
        private void TacxFecReadCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            if (CheckCharacteristicResponse(
                    characteristic,
                    response,
                    (info, bleResponse) => new TacxValue(bleResponse.Data),
                    out TacxValue tacxValue
                )
                != CommandResponseCode.Success)
            {
                return;
            }

            InvokeCharacteristicChanged(tacxValue);

            switch (tacxValue.FePageValue)
            {
                // Each field present on the page registers its attribute capability before its
                // value is recorded. Absent fields are skipped.
                case GeneralFeDataPageValue generalFeDataPageValue:
                    if (generalFeDataPageValue.HeartRate != null)
                    {
                        CheckAndAddCapabilities(SydenorAttribute.HeartRate, DeviceSourceType.HeartRate);
                        RecordValue(SydenorAttribute.HeartRate, generalFeDataPageValue.HeartRate.Value);
                    }

                    if (generalFeDataPageValue.Speed != null)
                    {
                        CheckAndAddCapabilities(SydenorAttribute.Speed, DeviceSourceType.CyclingSpeedToPower);
                        RecordValue(SydenorAttribute.Speed, generalFeDataPageValue.Speed.Value);
                    }

                    break;
                case FeCapabilitiesPageValue feCapabilitiesPageValue:
                    // Supported commands come from the trainer's capability flags. An empty set
                    // still completes detection.
                    var commandTypes = CommandType.None;
                    if (feCapabilitiesPageValue.Capabilities.HasFlag(FeCapabilitiesFlags.TargetPowerSupport))
                    {
                        commandTypes |= CommandType.SetTargetPower;
                    }

                    if (feCapabilitiesPageValue.Capabilities.HasFlag(FeCapabilitiesFlags.SimulationModeSupport))
                    {
                        commandTypes |= CommandType.SetSimParameters;
                    }

                    SetCapabilitiesRead(commandTypes);
                    break;
                case CommandStatusFePageValue commandStatusFePageValue:
                    HandleCommandStatusResponse(commandStatusFePageValue);
                    break;
                case BikeTrainerFePageValue bikeTrainerFePageValue:
                    if (bikeTrainerFePageValue.InstantPower != null)
                    {
                        CheckAndAddCapabilities(SydenorAttribute.Power, DeviceSourceType.CyclingPower);
                        RecordValue(SydenorAttribute.Power, bikeTrainerFePageValue.InstantPower.Value);
                    }

                    if (bikeTrainerFePageValue.Cadence != null)
                    {
                        CheckAndAddCapabilities(SydenorAttribute.Cadence, DeviceSourceType.CyclingCadence);
                        RecordValue(SydenorAttribute.Cadence, bikeTrainerFePageValue.Cadence.Value);
                    }

                    break;
                // Recognised pages with nothing to record, and a null page from the parser, are
                // ignored without logging.
                case GeneralSettingsFePageValue _:
                case TrainerTorqueFePageValue _:
                case ManufacturerIdentificationPageValue _:
                case ProductInformationPageValue _:
                case null:
                    break;
                default:
                    if (Debug)
                    {
                        log.Debug(DeviceLogFormatter.Format(characteristic, $"Unknown page: {tacxValue.FePageValue.Page}"));
                    }

                    break;
            }
        }

        /// <summary>
        /// Shared completion for every detection path. It registers commands, sets the flag read by
        /// CheckState, stops the watchdog and re-evaluates service state.
        /// </summary>
        private void SetCapabilitiesRead(CommandType newCommands)
        {
            AddSupportedCommand(newCommands);
            capabilitiesRead = true;

            DisposeWatchdog();

            CheckAndSetState();
        }

        private void DisposeWatchdog()
        {
            this.capabilitiesReadWatchdog?.Dispose();
            this.capabilitiesReadWatchdog = null;
        }

        /// <summary>
        /// Only a Pass status changes the mirror. A target power page replaces the power and clears
        /// simulation. A wind or track page replaces its own half, keeps the other half and clears
        /// power.
        /// </summary>
        private void HandleCommandStatusResponse(CommandStatusFePageValue value)
        {
            if (value.CommandStatus != CommandStatusValue.Pass)
            {
                return;
            }

            // Update last command processed on trainer
            switch (value.LastCommandId)
            {
                case FePage.TargetPowerControlPage0X31:
                    targetPowerOnDevice = value.TargetPower;
                    targetSimParamsOnDevice = null;
                    break;
                case FePage.WindResistanceControlPage0X32:
                    targetPowerOnDevice = null;
                    targetSimParamsOnDevice = new ComposedParams<TrackParams, WindParams>(targetSimParamsOnDevice?.Param1, value.WindParams);
                    break;
                case FePage.TrackResistanceControlPage0X33:
                    targetPowerOnDevice = null;
                    targetSimParamsOnDevice = new ComposedParams<TrackParams, WindParams>(value.TargetTrack, targetSimParamsOnDevice?.Param2);
                    break;
            }
        }
    }
}
