/*
 * Drives a trainer's control point characteristic on top of the cycling power service, handling
 * target power (ERG) and simulation commands. Discovery finds the control point and subscribes to
 * it; only after the subscription succeeds are both commands advertised and can the service become
 * ready. Commands become parameter objects that are written only when they differ from what is
 * cached as being on the device. Replies arriving on the subscription update that cache, and
 * simulation replies re-enter SendCommand so the settings and grade packets go out one at a time.
 * Power and simulation caches clear each other on every reply.
 */
#define NLOG_ALL

using System;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Ble.CyclingPower;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils;
using FixType = Sydenor.Backend.Device.Ble.Service.FixType;

namespace Sydenor.Backend.Device.Ble.Allaria {
    public class AllariaService : CyclingPowerService {
        /// <summary>
        /// Control point found during discovery; it stays null until then, and both power and
        /// simulation commands are routed to it.
        /// </summary>
        private BleCharacteristicInfo kickrCharacteristic;
        /// <summary>
        /// Set once the control point subscription succeeds; CheckState requires it.
        /// </summary>
        private bool subscribed;
        /// <summary>
        /// Last target power known to be on the device, taken from the device echo or the sent
        /// parameters; cleared by any simulation reply.
        /// </summary>
        private PowerParams targetPowerOnDevice;
        /// <summary>
        /// Last grade and settings known to be on the device; either half may be null, and the
        /// whole is cleared by an ERG reply.
        /// </summary>
        private ComposedParams<SlopeParams, SimSettingParams> simParamsOnDevice;

        /// <summary>
        /// Debug output needs both the logger's debug level and the app config switch.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugBleAllaria;

        internal AllariaService(BleServiceInfo service, IDeviceEnvironment settings, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated,
                FixType fixesToApply) : base(service, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated, fixesToApply) { }

        /// <summary>
        /// A null characteristic from CheckServiceCanSendCommand means the command cannot go out,
        /// so false is returned without writing. Command types not handled here fall through to the
        /// base service.
        /// </summary>
        public override bool SendCommand(Command command) {
            var characteristic = CheckServiceCanSendCommand(command);

            if (characteristic == null) {
                return false;
            }
            
            switch (command.Type) {
                case CommandType.SetTargetPower:
                    return ProcessBasicCommand(command, characteristic, (int power) => new PowerParams(power), SendTargetPower);
                case CommandType.SetSimParameters:
                    // The grade half comes from the command, while the settings half also takes
                    // weight and rolling resistance from the device environment.
                    return ProcessBasicCommand<SimModeParameters, ComposedParams<SlopeParams, SimSettingParams>>(
                        command,
                        characteristic,
                        simParams => new ComposedParams<SlopeParams, SimSettingParams>(new SlopeParams(simParams), new SimSettingParams(simParams, settings)),
                        SendSimParams);
            }

            return base.SendCommand(command);
        }

        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type) {
            switch (type) {
                case CommandType.SetTargetPower:
                case CommandType.SetSimParameters:
                    return kickrCharacteristic;
            }

            return base.GetCharacteristicForCommandType(type);
        }

        /// <summary>
        /// Every discovered characteristic matching the control point GUID is stored and
        /// subscribed, with ControlPointCharacteristicRead handling its incoming data. If none
        /// matches, the service is marked Failed.
        /// </summary>
        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response) {
            base.CharacteristicsDiscovered(response);

            response.Data.ForEach(characteristic => {
                if (!characteristic.MatchGuid(BleApi.Characteristics.AllariaControlPoint)) {
                    return;
                }

                kickrCharacteristic = characteristic;
                SubscribeCharacteristic(kickrCharacteristic, ControlPointCharacteristicSubscribed, ControlPointCharacteristicRead, true);
            });

            if (kickrCharacteristic == null) {
                State = ServiceState.Failed;
            }
        }

        /// <summary>
        /// Power and simulation commands are only advertised once the subscription is confirmed,
        /// and re-checking the state lets CheckState pass now that subscribed is set.
        /// </summary>
        private void ControlPointCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response) {
            AddSupportedCommand(CommandType.SetTargetPower | CommandType.SetSimParameters);
            subscribed = true;
            CheckAndSetState();
        }

        /// <summary>
        /// The ERG packet is written only when NeedsSendResistance reports a difference from the
        /// cache. Otherwise the command completes at once with the cached power and no device round
        /// trip.
        /// </summary>
        private bool SendTargetPower(Command command, BleCharacteristicInfo characteristic, PowerParams powerParams) {
            if (NeedsSendResistance(targetPowerOnDevice, powerParams)) {
                return WriteControlResistance(characteristic, AllariaFactory.SetPowerPacket(powerParams));
            }

            RemoveAndInvokeCommandSuccess(command, characteristic, targetPowerOnDevice?.Power);
            return true;
        }

        /// <summary>
        /// Each call sends at most one packet and relies on the reply handler calling SendCommand
        /// again. With no cache, settings go first; next the grade is sent if it differs, then the
        /// settings if they differ. Once nothing differs, the command succeeds with the cached
        /// grade and wind coefficient.
        /// </summary>
        private bool SendSimParams(Command command, BleCharacteristicInfo characteristic, ComposedParams<SlopeParams, SimSettingParams> simParams) {
            var slopeParams = simParams.Param1;
            var simSettingParams = simParams.Param2;

            if (simParamsOnDevice == null) {
                return WriteControlResistance(characteristic, AllariaFactory.SetSimPacket(simSettingParams));
            }

            if (NeedsSendResistance(simParamsOnDevice?.Param1, slopeParams)) {
                return WriteControlResistance(characteristic, AllariaFactory.SetSlopePacket(slopeParams));
            }

            if (NeedsSendResistance(simParamsOnDevice.Param2, simSettingParams)) {
                return WriteControlResistance(characteristic, AllariaFactory.SetSimPacket(simSettingParams));
            }

            RemoveAndInvokeCommandSuccess(command, characteristic, 
                new SimModeParameters(simParamsOnDevice.Param1.Slope, simParamsOnDevice.Param2.Cw));
            return true;
        }

        /// <summary>
        /// The pending command is taken off before the reply is parsed into a ControlPointValue,
        /// and any non-success result is reported as an error on it. Successful values are
        /// forwarded as characteristic changes even when no command is pending.
        /// </summary>
        private void ControlPointCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response) {
            var commandWrapper = GetAndRemoveCommand(characteristic);
            var result = CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new ControlPointValue(bleResponse.Data),
                out var value);

            if (result != CommandResponseCode.Success) {
                BleService.InvokeError(commandWrapper, result);
                return;
            }

            InvokeCharacteristicChanged(value);

            var command = commandWrapper?.Command;

            if (command == null) {
                return;
            }

            switch (command.Type) {
                case CommandType.SetTargetPower: {
                    // The power echoed by the device wins over the requested one; if neither
                    // exists, the cache keeps its old value and a warning is logged.
                    if (value.RequestCode == ControlPointOpCode.SetErgMode) {
                        if (value.PowerParams != null) {
                            targetPowerOnDevice = value.PowerParams;
                        } else if (commandWrapper.Params is PowerParams pp) {
                            targetPowerOnDevice = pp;
                        } else {
                            log.Warn(DeviceLogFormatter.Format(characteristic, $"Command returned with no value: {command.Type}"));
                        }

                        simParamsOnDevice = null;
                        command.InvokeAction(CommandResponseCode.Success, targetPowerOnDevice?.Power);
                        return;
                    }

                    break;
                }
                case CommandType.SetSimParameters: {
                    // For a settings reply, the cached grade is kept and the settings half is
                    // taken from the sent parameters. The same command is then sent again to move
                    // on to the grade comparison.
                    if (value.RequestCode == ControlPointOpCode.SetSimMode) {
                        if (commandWrapper.Params is ComposedParams<SlopeParams, SimSettingParams> paramsData) {
                            simParamsOnDevice = new ComposedParams<SlopeParams, SimSettingParams>(simParamsOnDevice?.Param1, paramsData.Param2);
                        } else {
                            log.Warn(DeviceLogFormatter.Format(characteristic, $"Command returned with no value: {command.Type}"));
                        }

                        targetPowerOnDevice = null;

                        if (Debug) {
                            log.Debug(DeviceLogFormatter.Format(characteristic, "Simulation params response: " + value.RawData.ToHexString()));
                        }

                        SendCommand(command);
                        return;
                    }

                    // For a grade reply, the grade echoed by the device is preferred over the one
                    // sent, while the cached settings are kept.
                    if (value.RequestCode == ControlPointOpCode.SetGrade) {
                        if (value.SlopeParams != null) {
                            simParamsOnDevice = new ComposedParams<SlopeParams, SimSettingParams>(value.SlopeParams, simParamsOnDevice?.Param2);
                        } else if (commandWrapper.Params is ComposedParams<SlopeParams, SimSettingParams> paramsData) {
                            simParamsOnDevice = new ComposedParams<SlopeParams, SimSettingParams>(paramsData.Param1, simParamsOnDevice?.Param2);
                        } else {
                            log.Warn(DeviceLogFormatter.Format(characteristic, $"Command returned with no value: {command.Type}"));
                        }
                        
                        targetPowerOnDevice = null;

                        SendCommand(command);
                        return;
                    }

                    break;
                }
            }
            

            // Replies whose op code does not match the pending command's type fail that command as
            // UnexpectedResult.
            log.Warn(DeviceLogFormatter.Format(characteristic, $"Unexpected command type: {command.Type} " +
                    $"and request code: {value.RequestCode} [0x{value.RequestCode:X}]"));
            BleService.InvokeError(commandWrapper, CommandResponseCode.UnexpectedResult);
        }

        protected override bool CheckState() {
            return subscribed && base.CheckState();
        }

        private static readonly new NLogger log = SydenorLogger.GetLogger();
    }
}
