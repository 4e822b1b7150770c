/*
 * Drives a fitness machine exposed over the Bluetooth FTMS service: it discovers the service's
 * characteristics, reads the feature flags to decide which capabilities and commands to advertise,
 * and streams indoor bike data into recorded power, speed, cadence and heart rate values. The
 * service only reports itself ready once the feature read and every needed subscription have
 * completed. Resistance commands go through the Control Point characteristic in a chained
 * sequence: request control first, then optionally start the training session, then the actual
 * power or slope write. Each response re-sends the pending command until the final write succeeds.
 * Status notifications and control point replies keep a cached copy of the target last set on the
 * device, so repeated identical targets can be answered without writing again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.IO;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;
using PeldaRia.Logging;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    public class FtmsService : BleService
    {
        /// <summary>
        /// Sport profile reported for indoor bike data.
        /// </summary>
        private const SportProfile IndoorBikeDataSportProfile = SportProfile.Cycling;
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Set during discovery; stays null when the machine has no Control Point, in which case
        /// CheckState does not wait for its subscription.
        /// </summary>
        private BleCharacteristicInfo controlPointCharacteristic;

        /// <summary>
        /// Status characteristic, or null when the machine does not expose one.
        /// </summary>
        private BleCharacteristicInfo statusCharacteristic;

        private bool featureRead;

        private bool indoorBikeDataSubscribed;

        private bool controlPointSubscribed;

        private bool statusSubscribed;

        private bool supportsCalibration;

        /// <summary>
        /// Becomes true when a RequestControl reply reports success, and false when a
        /// ControlPermissionLost status arrives; while false, every resistance command is turned
        /// into a request-control write.
        /// </summary>
        private bool resistanceControlGranted;

        /// <summary>
        /// Only consulted when RequiresStartTrainingSession is set; it is cleared together with
        /// control permission so a session is started again after control is regained.
        /// </summary>
        private bool trainingSessionStarted;

        /// <summary>
        /// Last power target known to be on the device. It and targetSlopeOnDevice are kept
        /// mutually exclusive: whenever one is set, the other is cleared.
        /// </summary>
        private PowerParams targetPowerOnDevice;

        private SlopeParams targetSlopeOnDevice;

        /// <summary>
        /// Debug logging needs both the logger's debug level and the FTMS debug switch in app
        /// config.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugBleFtms;

        internal FtmsService(BleServiceInfo service, IDeviceEnvironment settings, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated, FixType fixesToApply)
            : base(service, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated, fixesToApply)
        {
        }

        /// <summary>
        /// Readiness test used by CheckAndSetState. Feature read and bike data subscription are
        /// always required; status and control point subscriptions are required only if those
        /// characteristics were found. Example: a machine with no status characteristic and a
        /// control point is ready after feature read, bike data subscribed and control point
        /// subscribed.
        /// </summary>
        protected override bool CheckState()
        {
            if (featureRead && indoorBikeDataSubscribed && (statusCharacteristic == null || statusSubscribed))
            {
                return controlPointCharacteristic == null || controlPointSubscribed;
            }
            return false;
        }

        /// <summary>
        /// When set, slope commands need a StartOrResume write after control is granted and before
        /// the first slope write.
        /// </summary>
        internal bool RequiresStartTrainingSession { get; set; }

        /// <summary>
        /// Each call sends at most one Control Point write. Replies handled in
        /// ControlPointCharacteristicRead call this method again with the same command to advance
        /// the chain. Example for SetSimParameters with RequiresStartTrainingSession on a fresh
        /// connection: first call writes request control; the granted reply re-sends, which writes
        /// StartOrResume; that reply marks the session started and re-sends, which finally writes
        /// the slope.
        /// </summary>
        public override bool SendCommand(Command command)
        {
            BleCharacteristicInfo char2 = CheckServiceCanSendCommand(command);
            if (char2 == null)
            {
                return false;
            }

            switch (command.Type)
            {
                case CommandType.SetTargetPower:
                    if (!resistanceControlGranted)
                    {
                        return ProcessBasicCommand(command, char2, SendRequestControl);
                    }
                    return ProcessBasicCommand(command, char2, (int power) => new PowerParams(power), SendTargetPower);
                case CommandType.SetSimParameters:
                    if (!resistanceControlGranted)
                    {
                        return ProcessBasicCommand(command, char2, SendRequestControl);
                    }
                    if (RequiresStartTrainingSession && !trainingSessionStarted)
                    {
                        return ProcessBasicCommand(command, char2, SendStartOrResume);
                    }
                    return ProcessBasicCommand(command, char2, (SimModeParameters simParams) => new SlopeParams(simParams, settings), SendTargetSlope);
                case CommandType.RequestFtmsControl:
                    if (!resistanceControlGranted)
                    {
                        return ProcessBasicCommand(command, char2, SendRequestControl);
                    }
                    // Control is already held, so there is nothing to send and false is returned.
                    return false;
                default:
                    return base.SendCommand(command);
            }
        }

        /// <summary>
        /// Power, simulation, circumference and control requests all use the Control Point, so the
        /// result is null when the machine lacks one. Any other command type yields null here.
        /// </summary>
        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            if (type == CommandType.SetTargetPower || type == CommandType.SetSimParameters || type == CommandType.SetCircumference || type == CommandType.RequestFtmsControl)
            {
                return controlPointCharacteristic;
            }
            return null;
        }

        /// <summary>
        /// Indoor Bike Data is mandatory: without it the service fails and nothing is read or
        /// subscribed. The Control Point is only stored here; its subscription waits until the
        /// feature read has finished.
        /// </summary>
        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            if (!response.Data.Any((BleCharacteristicInfo ch) => ch.MatchGuid(BleApi.Characteristics.IndoorBikeData)))
            {
                State = ServiceState.Failed;
            }
            else
            {
                response.Data.ForEach(delegate(BleCharacteristicInfo characteristic)
                {
                    if (characteristic.MatchGuid(BleApi.Characteristics.FitnessMachineFeature))
                    {
                        ReadCharacteristic(characteristic, FeatureCharacteristicRead);
                    }
                    else if (characteristic.MatchGuid(BleApi.Characteristics.FitnessMachineControlPoint))
                    {
                        controlPointCharacteristic = characteristic;
                    }
                    else if (characteristic.MatchGuid(BleApi.Characteristics.FitnessMachineStatus))
                    {
                        statusCharacteristic = characteristic;
                        SubscribeCharacteristic(characteristic, StatusCharacteristicSubscribed, StatusCharacteristicRead);
                    }
                    else if (characteristic.MatchGuid(BleApi.Characteristics.IndoorBikeData))
                    {
                        SubscribeCharacteristic(characteristic, IndoorBikeDataCharacteristicSubscribed, BikeDataCharacteristicRead);
                    }
                });
            }
        }

        /// <summary>
        /// One-byte Control Point write with no parameters, sent with response so the reply arrives
        /// through ControlPointCharacteristicRead. The write callback itself does nothing.
        /// </summary>
        private bool SendRequestControl(BleCharacteristicInfo characteristic)
        {
            MemoryStreamWriter memoryStreamWriter = new MemoryStreamWriter();
            memoryStreamWriter.Write((byte)0);
            return WriteCharacteristic(characteristic, memoryStreamWriter.GetBytes(), BleCharacteristicWriteType.WriteWithResponse, delegate (IBleHwInterface source, BleCharacteristicInfo info, BleResponse<BleCharacteristicWriteType> response)
            {
            });
        }

        /// <summary>
        /// One-byte write with response; its reply is recognised in ControlPointCharacteristicRead
        /// by the StartOrResume request code.
        /// </summary>
        private bool SendStartOrResume(BleCharacteristicInfo characteristic)
        {
            MemoryStreamWriter memoryStreamWriter = new MemoryStreamWriter();
            memoryStreamWriter.Write((byte)7);
            return WriteCharacteristic(characteristic, memoryStreamWriter.GetBytes(), BleCharacteristicWriteType.WriteWithResponse);
        }

        /// <summary>
        /// When NeedsSendResistance reports that the device already holds an equivalent target, no
        /// write is made: the pending command is removed and completed at once with the cached
        /// power.
        /// </summary>
        private bool SendTargetPower(Command command, BleCharacteristicInfo characteristic, PowerParams powerParams)
        {
            if (!NeedsSendResistance(targetPowerOnDevice, powerParams))
            {
                GetAndRemoveCommand(characteristic, command.Type);
                command.InvokeSuccessAction(targetPowerOnDevice?.Power);
                return true;
            }
            return WriteControlResistance(characteristic, FtmsFactory.SetPowerPacket(powerParams));
        }

        /// <summary>
        /// Same shortcut as SendTargetPower, but the command completes with the simulation
        /// parameters built from the cached slope.
        /// </summary>
        private bool SendTargetSlope(Command command, BleCharacteristicInfo characteristic, SlopeParams slopeParams)
        {
            if (!NeedsSendResistance(targetSlopeOnDevice, slopeParams))
            {
                GetAndRemoveCommand(characteristic, command.Type);
                command.InvokeSuccessAction(SimModeParamsOnDevice());
                return true;
            }
            return WriteControlResistance(characteristic, FtmsFactory.SetSlopePacket(slopeParams));
        }

        private void ControlPointCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
        {
            controlPointSubscribed = true;
            CheckAndSetState();
        }

        private void StatusCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
        {
            statusSubscribed = true;
            CheckAndSetState();
        }

        private void IndoorBikeDataCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
        {
            indoorBikeDataSubscribed = true;
            CheckAndSetState();
        }

        /// <summary>
        /// A failed or unparsable feature read fails the whole service. On success, speed is always
        /// advertised, while power, cadence and heart rate depend on the feature bits. The
        /// supported command flags are combined with bitwise OR; for example, a machine supporting
        /// target power and bike simulation ends up with SetTargetPower | SetSimParameters.
        /// </summary>
        private void FeatureCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            if (CheckCharacteristicResponse(characteristic, response, (BleCharacteristicInfo info, BleResponse<byte[]> bleResponse) => new FeatureValue(response.Data), out var value) != CommandResponseCode.Success)
            {
                State = ServiceState.Failed;
            }
            else
            {
                CheckAndAddCapabilities(SydenorAttribute.Speed, DeviceSourceType.CyclingSpeedToPower);
                if (value.SupportsPower)
                {
                    CheckAndAddCapabilities(SydenorAttribute.Power, DeviceSourceType.CyclingPower);
                }
                if (value.SupportsCadence)
                {
                    CheckAndAddCapabilities(SydenorAttribute.Cadence, DeviceSourceType.CyclingCadence);
                }
                if (value.SupportsHeartRate)
                {
                    CheckAndAddCapabilities(SydenorAttribute.HeartRate, DeviceSourceType.HeartRate);
                }
                supportsCalibration = value.SupportsCalibration;
                CommandType commandType = CommandType.None;
                if (value.SupportsSetWheelCircumference)
                {
                    commandType |= CommandType.SetCircumference;
                }
                if (value.SupportsTargetPower)
                {
                    commandType |= CommandType.SetTargetPower;
                }
                if (value.SupportsBikeSimulation)
                {
                    commandType |= CommandType.SetSimParameters;
                }
                if (value.SupportsInclination)
                {
                    commandType |= CommandType.SetTargetInclination;
                }
                // Logs a warning when exactly one of power and slope control is supported.
                if (value.SupportsTargetPower != value.SupportsBikeSimulation)
                {
                    log.WarnOncePerAppOrDebug(null, Debug, () => DeviceLogFormatter.Format(characteristic, $"Supports power: {value.SupportsTargetPower}, " + $"slope: {value.SupportsBikeSimulation}"), characteristic, "SupportsOnlyPowerOrSlopeMode");
                }
                AddSupportedCommand(commandType);
                InvokeCharacteristicChanged(value);
                // featureRead is set before CheckAndSetState so the readiness test can pass here
                // if the subscriptions have already completed.
                featureRead = true;
                // Subscribing the Control Point only after the capabilities are known means
                // command replies cannot arrive before supported commands are registered.
                if (controlPointCharacteristic != null)
                {
                    SubscribeCharacteristic(controlPointCharacteristic, ControlPointCharacteristicSubscribed, ControlPointCharacteristicRead);
                }
                CheckAndSetState();
            }
        }

        /// <summary>
        /// Parses each notification with speed in meters per second. Unparsable notifications are
        /// dropped without a warning. Each field present adds its capability with a mismatch
        /// warning, then records the value, so a field missing from the feature bits can still be
        /// added.
        /// </summary>
        private void BikeDataCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            if (CheckCharacteristicResponse(characteristic, response, (BleCharacteristicInfo info, BleResponse<byte[]> bleResponse) => new IndoorBikeDataValue(bleResponse.Data, Unit.MetersPerSecond), out var value) != CommandResponseCode.Success)
            {
                return;
            }
            if (value.InstantPower.HasValue)
            {
                CheckAndAddCapabilities(SydenorAttribute.Power, DeviceSourceType.CyclingPower, warnMismatch: true);
                RecordValue(SydenorAttribute.Power, value.InstantPower.Value);
            }
            if (value.InstantSpeed.HasValue)
            {
                CheckAndAddCapabilities(SydenorAttribute.Speed, DeviceSourceType.CyclingSpeedToPower, warnMismatch: true);
                RecordValue(SydenorAttribute.Speed, value.InstantSpeed.Value);
            }
            if (value.InstantCadence.HasValue)
            {
                CheckAndAddCapabilities(SydenorAttribute.Cadence, DeviceSourceType.CyclingCadence, warnMismatch: true);
                RecordValue(SydenorAttribute.Cadence, value.InstantCadence.Value);
            }
            if (value.HeartRate.HasValue)
            {
                CheckAndAddCapabilities(SydenorAttribute.HeartRate, DeviceSourceType.HeartRate, warnMismatch: true);
                RecordValue(SydenorAttribute.HeartRate, value.HeartRate.Value);
            }
            InvokeCharacteristicChanged(value);
        }
        
        /// <summary>
        /// Handles replies to every Control Point write. It takes the oldest pending command for
        /// this characteristic and ignores the reply if there is none. Control grant replies are
        /// consumed first, then errors are reported, and finally the successful reply is applied by
        /// command type.
        /// </summary>
        private void ControlPointCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            CommandWrapper commandWrapper = GetAndRemoveCommand(characteristic);
            Command command = commandWrapper?.Command;
            if (command == null)
            {
                return;
            }
            CommandResponseCode responseType = CheckCharacteristicResponse(characteristic, response, (BleCharacteristicInfo info, BleResponse<byte[]> bleResponse) => new ControlPointValue(bleResponse.Data), out var value);
            if (CheckControlGrantedResponse(characteristic, command, responseType, value))
            {
                return;
            }
            if (responseType != CommandResponseCode.Success)
            {
                // A failed StartOrResume reply still marks the session as started, so the next
                // SetSimParameters call skips straight to the slope write. The error is still
                // reported for this command.
                if (RequiresStartTrainingSession && value != null && value.RequestCode == ControlPointOpCode.StartOrResume)
                {
                    trainingSessionStarted = true;
                }
                InvokeError(commandWrapper, responseType);
                return;
            }
            switch (command.Type)
            {
                case CommandType.SetTargetPower:
                    // The device's echoed value is preferred. When the reply carries none, the
                    // parameters that were sent are used instead.
                    if (value.PowerParams != null)
                    {
                        targetPowerOnDevice = value.PowerParams;
                    }
                    else if (commandWrapper.Params is PowerParams powerParams)
                    {
                        targetPowerOnDevice = powerParams;
                    }
                    else
                    {
                        log.Warn(DeviceLogFormatter.Format(characteristic, $"Command returned with no value: {command.Type}"));
                    }
                    targetSlopeOnDevice = null;
                    if (targetPowerOnDevice == null)
                    {
                        log.Warn(DeviceLogFormatter.Format(characteristic, "Null targetPowerOnDevice"));
                    }
                    else
                    {
                        command.InvokeSuccessAction(targetPowerOnDevice.Power);
                    }
                    break;
                case CommandType.SetSimParameters:
                    // This branch is an intermediate step in the chain: the session is now started
                    // and the same command is sent again to perform the slope write. Its success
                    // action only runs later, on the IndoorBikeSimulationParameter reply.
                    if (value.RequestCode == ControlPointOpCode.StartOrResume)
                    {
                        trainingSessionStarted = true;
                        SendCommand(command);
                    }
                    else if (value.RequestCode == ControlPointOpCode.IndoorBikeSimulationParameter)
                    {
                        if (value.SlopeParams != null)
                        {
                            targetSlopeOnDevice = value.SlopeParams;
                        }
                        else if (commandWrapper.Params is SlopeParams slopeParams)
                        {
                            targetSlopeOnDevice = slopeParams;
                        }
                        else
                        {
                            log.Warn(DeviceLogFormatter.Format(characteristic, $"Command returned with no value: {command.Type}"));
                        }
                        targetPowerOnDevice = null;
                        if (targetSlopeOnDevice == null)
                        {
                            log.Warn(DeviceLogFormatter.Format(characteristic, "Null targetSlopeOnDevice"));
                        }
                        else
                        {
                            command.InvokeSuccessAction(SimModeParamsOnDevice());
                        }
                    }
                    break;
                case CommandType.SetCircumference:
                    command.InvokeSuccessAction(value.Circumference);
                    break;
            }
        }

        /// <summary>
        /// Returns true for any successful reply to a RequestControl write, whether control was
        /// granted or refused, so the caller stops processing it. When control is granted, the
        /// waiting command is re-sent, or completed directly when it was only a control request.
        /// When refused, a warning is logged and the command, already removed by the caller, gets
        /// no callback.
        /// </summary>
        private bool CheckControlGrantedResponse(BleCharacteristicInfo characteristic, Command command, CommandResponseCode responseType, ControlPointValue value)
        {
            if (responseType != CommandResponseCode.Success || value.RequestCode != ControlPointOpCode.RequestControl)
            {
                return false;
            }
            if (value.Result == ControlPointResponseValue.Success)
            {
                if (Debug)
                {
                    log.Debug(DeviceLogFormatter.Format(characteristic, "Control granted"));
                }
                resistanceControlGranted = true;
                if (command != null)
                {
                    if (command.Type != CommandType.RequestFtmsControl)
                    {
                        SendCommand(command);
                    }
                    else
                    {
                        command.InvokeAction(CommandResponseCode.Success);
                    }
                }
            }
            else
            {
                log.Warn(DeviceLogFormatter.Format(characteristic, "Control NOT granted"));
            }
            return true;
        }

        /// <summary>
        /// Applies changes the machine reports on its own, such as a target set by another client,
        /// to the cached targets. Read failures are logged and otherwise ignored.
        /// </summary>
        private void StatusCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            CommandResponseCode commandResponseCode = CheckCharacteristicResponse(characteristic, response, (BleCharacteristicInfo info, BleResponse<byte[]> bleResponse) => new StatusValue(bleResponse.Data), out var value);
            if (commandResponseCode != CommandResponseCode.Success)
            {
                log.Warn(DeviceLogFormatter.Format(characteristic, $"Read failed, response type: {commandResponseCode}."));
                return;
            }
            if (Debug)
            {
                log.Debug(DeviceLogFormatter.Format(characteristic, $"Status changes: {value.StatusCode}"));
            }
            switch (value.StatusCode)
            {
                case StatusOpCode.TargetPowerChanged:
                    if (value.PowerParams != null)
                    {
                        targetPowerOnDevice = value.PowerParams;
                        targetSlopeOnDevice = null;
                    }
                    break;
                case StatusOpCode.IndoorBikeSimulationParametersChanged:
                    if (value.SlopeParams != null)
                    {
                        targetPowerOnDevice = null;
                        targetSlopeOnDevice = value.SlopeParams;
                    }
                    break;
                // Clearing both flags makes the next resistance command request control again and,
                // if required, restart the training session.
                case StatusOpCode.ControlPermissionLost:
                    log.Warn(DeviceLogFormatter.Format(characteristic, "Control lost!"));
                    resistanceControlGranted = false;
                    trainingSessionStarted = false;
                    break;
            }
        }

        /// <summary>
        /// Dereferences targetSlopeOnDevice, so it must be non-null when this is called.
        /// </summary>
        private SimModeParameters SimModeParamsOnDevice()
        {
            return new SimModeParameters(targetSlopeOnDevice.Slope, targetSlopeOnDevice.WindResistanceCoefficient);
        }
    }
}
