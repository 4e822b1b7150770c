/*
 * Drives CycleOps trainers through one vendor control point characteristic. The constructor and
 * the subscription callback together choose the offered commands by product type, and the service
 * counts as ready only once that characteristic is subscribed. SendCommand answers the calibration
 * parameter and type queries locally and writes the other commands as control point packets.
 * Completion is left to CycleOpsControlPointCharacteristicRead, which parses each reply, removes
 * the pending command and finishes or fails it. The cached power and slope targets and the
 * calibration status are shared by the senders, the write callbacks and that reply handler.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Text;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Calibration;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Utils.Units;

#endregion

namespace Sydenor.Backend.Device.Ble.CycleOps
{
    public class CycleOpsService : BleService
    {
        /// <summary>
        /// Subtracted from settings.TotalWeight to give the user weight sent with slope targets;
        /// the packet writers also take it as their buffer size.
        /// </summary>
        private const int DefaultDeviceBikeWeight = 10;

        /// <summary>
        /// Set in CharacteristicsDiscovered; it is the characteristic returned for all control
        /// point commands.
        /// </summary>
        private BleCharacteristicInfo cycleOpsControlPointCharacteristic;

        /// <summary>
        /// The only condition CheckState tests; it becomes true in the subscription callback.
        /// </summary>
        private bool cycleOpsControlPointCharacteristicSubscribed;

        /// <summary>
        /// Last targets the device confirmed. A matching confirmed reply sets one and clears the
        /// other, and any other set/get reply clears both, so NeedsSendResistance compares a new
        /// request with what the trainer actually holds.
        /// </summary>
        private PowerParams targetPowerOnDevice;
        private SlopeParams targetSlopeOnDevice;

        public ProductType ProductType { get; }

        /// <summary>
        /// Starts as NotCalibrated. Write callbacks move it to WarmUp or Initializing, and
        /// GetCalibrationValue replies set Success or Failed; GetRollDownCalibrationStatus reports
        /// it.
        /// </summary>
        private KeepSpeedCalibrationStatus calibrationStatus =
            new KeepSpeedCalibrationStatus(RollDownCalibrationStatus.NotCalibrated);

        public CycleOpsService(
            BleServiceInfo serviceInfo,
            IDeviceEnvironment settings,
            IBleHwInterface hwInterface,
            ServiceStateChanged serviceStateChanged,
            ServiceCapabilitiesUpdated serviceCapabilitiesUpdated,
            ProductType productType = ProductType.Unknown) : base(serviceInfo, settings, hwInterface,
            serviceStateChanged, serviceCapabilitiesUpdated, FixType.None)
        {
            ProductType = productType;
            // Phantom gets gear commands here, and PowerBeam and DirectDriveTrainer get roll-down
            // calibration commands. Power and sim commands are added later, in
            // SetSupportedCommandsByProductType, once the control point is subscribed.
            switch (productType)
            {
                case ProductType.Phantom:
                    AddSupportedCommand(
                        CommandType.SetTargetGear |
                        CommandType.GetCurrentGear
                    );
                    break;
                case ProductType.PowerBeam:
                case ProductType.DirectDriveTrainer:
                    AddSupportedCommand(
                        CommandType.WarmupRollDownCalibration |
                        CommandType.StartRollDownCalibration |
                        CommandType.StopRollDownCalibration |
                        CommandType.GetRollDownCalibrationStatus |
                        CommandType.GetRollDownCalibrationParameters |
                        CommandType.GetRollDownCalibrationType
                    );
                    break;
                default:
                    break;
            }
        }

        protected override TimeSpan PreventIdleTimeSpan => TimeSpan.FromSeconds(30);

        /// <summary>
        /// The constructor adds SetTargetGear only for Phantom.
        /// </summary>
        public bool SupportsGearing => SupportsCommands(CommandType.SetTargetGear);

        public double? CurrentGear { get; private set; }

        public override bool SendCommand(Command command)
        {
            switch (command.Type)
            {
                // Lie so that calibration can start
                case CommandType.GetRollDownCalibrationParameters:
                    // Answered before the characteristic check, so it works even before
                    // subscription: keep speed between 18 and 21 mph (about 8.05 and 9.39 m/s) for
                    // two minutes.
                    command.InvokeAction(
                        CommandResponseCode.Success
                        , new KeepSpeedCalibrationParameters(
                            UnitConverter.ConvertSpeed(18, Unit.MilesPerHour, Unit.MetersPerSecond),
                            UnitConverter.ConvertSpeed(21, Unit.MilesPerHour, Unit.MetersPerSecond),
                            TimeSpan.FromSeconds(2 * 60)));
                    return true;
                case CommandType.GetRollDownCalibrationType:
                    command.InvokeAction(CommandResponseCode.Success, RollDownCalibrationType.KeepSpeed);
                    return true;
            }

            // A null characteristic ends the call here with false, before any packet is built.
            var characteristic = CheckServiceCanSendCommand(command);
            if (characteristic == null)
            {
                return false;
            }

            switch (command.Type)
            {
                case CommandType.SetTargetPower:
                    return ProcessBasicCommand(command, characteristic, (int power) => new PowerParams(power), SendTargetPower);
                case CommandType.SetSimParameters:
                    return ProcessBasicCommand(command, characteristic,
                        (SimModeParameters param) =>
                        {
                            // Downhill slopes are flattened on PowerBeam only: a request of -3 is
                            // sent as 0 there but stays -3 on a DirectDriveTrainer. The user
                            // weight is the total minus the fixed bike weight, so 85 becomes 75.
                            var slope = param.Slope;
                            if (param.Slope < 0 && ProductType == ProductType.PowerBeam)
                            {
                                slope = 0;
                            }

                            return new SlopeParams(slope, settings.TotalWeight - DefaultDeviceBikeWeight);
                        }, SendTargetSlope);
                case CommandType.WarmupRollDownCalibration:
                    return ProcessBasicCommand(command, characteristic, CalibrationWarmup);
                case CommandType.StartRollDownCalibration:
                    return ProcessBasicCommand(command, characteristic, StartCalibration);
                case CommandType.StopRollDownCalibration:
                    return ProcessBasicCommand(command, characteristic, StopCalibration);
                case CommandType.GetRollDownCalibrationStatus:
                    // The cached status is reported at once, and then a GetCalibrationValue packet
                    // is written. Its reply sets Success or Failed for the next status query, so
                    // each answer reflects the previous poll.
                    command.Action?.Invoke(
                        new CommandResponseStatus(CommandType.GetRollDownCalibrationStatus,
                            CommandResponseCode.Success),
                        calibrationStatus);
                    return ProcessBasicCommand(command, characteristic, GetCalibrationValue);
            }

            return base.SendCommand(command);
        }

        /// <summary>
        /// Only these six commands map to the control point. The locally answered calibration
        /// queries and the gear commands get null.
        /// </summary>
        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            switch (type)
            {
                case CommandType.SetTargetPower:
                case CommandType.SetSimParameters:
                case CommandType.WarmupRollDownCalibration:
                case CommandType.StartRollDownCalibration:
                case CommandType.StopRollDownCalibration:
                case CommandType.GetRollDownCalibrationStatus:
                    return cycleOpsControlPointCharacteristic;
                default:
                    return null;
            }
        }

        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            // Every discovered characteristic matching the CycleOps control point GUID is stored
            // and subscribed, with one callback for the subscription and one for each reply.
            response.Data.ForEach(characteristic =>
            {
                if (characteristic.MatchGuid(BleApi.Characteristics.CycleOpsControlPoint))
                {
                    cycleOpsControlPointCharacteristic = characteristic;
                    SubscribeCharacteristic(cycleOpsControlPointCharacteristic,
                        CycleOpsControlPointCharacteristicSubscribed,
                        CycleOpsControlPointCharacteristicRead, true);
                }
            });
        }

        protected override bool CheckState()
        {
            return cycleOpsControlPointCharacteristicSubscribed;
        }

        /// <summary>
        /// When NeedsSendResistance reports a change, the power packet is written with no write
        /// callback and the reply handler finishes the command. Otherwise the command completes at
        /// once with the power already on the device.
        /// </summary>
        private bool SendTargetPower(Command command, BleCharacteristicInfo characteristic, PowerParams powerParams)
        {
            if (NeedsSendResistance(targetPowerOnDevice, powerParams))
            {
                return WriteControlResistance(characteristic, CycleOpsFactory.SetPowerPacket(powerParams), null);
            }

            RemoveAndInvokeCommandSuccess(
                command,
                characteristic,
                targetPowerOnDevice?.Power);
            return true;
        }

        /// <summary>
        /// Follows the same pattern as SendTargetPower. When nothing needs sending,
        /// SimModeParamsOnDevice builds the result from the cached slope.
        /// </summary>
        private bool SendTargetSlope(Command command, BleCharacteristicInfo characteristic, SlopeParams slopeParams)
        {
            if (NeedsSendResistance(targetSlopeOnDevice, slopeParams))
            {
                return WriteControlResistance(characteristic, CycleOpsFactory.SetSlopePacket(slopeParams), null);
            }

            RemoveAndInvokeCommandSuccess(
                command,
                characteristic,
                SimModeParamsOnDevice(command));
            return true;
        }

        private bool SetTargetGear(BleCharacteristicInfo characteristic, GearData gear)
        {
            var sendingGear = gear.Ratio;
            // Ratios outside 0.01 to 4.83 throw before anything is written.
            if (sendingGear < 0.01 || sendingGear > 4.83 /* Phantom FW limitations*/)
            {
                throw new ArgumentOutOfRangeException(
                    $"Unable to send such a gear: {gear}, gear ratio limits are <0.01;4.83>");
            }

            // The packet is the opcode as a 16-bit value, then the ratio in truncated hundredths,
            // so 2.5 becomes 250 and 1.237 becomes 123.
            var scaledGear = (ushort) (sendingGear * 100);
            var writer = new MemoryStreamWriter(new byte[DefaultDeviceBikeWeight]);
            writer.Write((short) CycleOpsControlPointOpCode.SetGear);
            writer.Write(scaledGear);
            return WriteCharacteristic(
                characteristic,
                writer.GetBytes(), BleCharacteristicWriteType.WriteWithResponse, null);
        }

        private bool GetCurrentGear(BleCharacteristicInfo characteristic)
        {
            var writer = new MemoryStreamWriter(new byte[DefaultDeviceBikeWeight]);
            writer.Write((short) CycleOpsControlPointOpCode.GetCurrentGear);
            return WriteCharacteristic(
                characteristic,
                writer.GetBytes(), BleCharacteristicWriteType.WriteWithResponse, null);
        }

        /// <summary>
        /// Each calibration packet is the roll-down opcode plus one control byte. The status
        /// changes in the write callback, not when the device's reply arrives; Conditioning moves
        /// it to WarmUp.
        /// </summary>
        private bool CalibrationWarmup(BleCharacteristicInfo characteristic)
        {
            var writer = new MemoryStreamWriter(new byte[DefaultDeviceBikeWeight]);
            writer.Write((short) CycleOpsControlPointOpCode.RollDownCalibration);
            writer.Write((byte) CalibrationControl.Conditioning);

            return WriteCharacteristic(
                characteristic,
                writer.GetBytes(), BleCharacteristicWriteType.WriteWithResponse, (hw, characteristicInfo, response) =>
                {
                    calibrationStatus = new KeepSpeedCalibrationStatus(RollDownCalibrationStatus.WarmUp);
                });
        }

        /// <summary>
        /// ActiveStart moves the status to Initializing once the write completes.
        /// </summary>
        private bool StartCalibration(BleCharacteristicInfo characteristic)
        {
            var writer = new MemoryStreamWriter(new byte[DefaultDeviceBikeWeight]);
            writer.Write((short) CycleOpsControlPointOpCode.RollDownCalibration);
            writer.Write((byte) CalibrationControl.ActiveStart);

            return WriteCharacteristic(
                characteristic,
                writer.GetBytes(), BleCharacteristicWriteType.WriteWithResponse, (hw, characteristicInfo, response) =>
                {
                    calibrationStatus = new KeepSpeedCalibrationStatus(RollDownCalibrationStatus.Initializing);
                });
        }

        /// <summary>
        /// Cancel resets the status, but a Success or Failed result is kept, so it can still be
        /// read after stopping.
        /// </summary>
        private bool StopCalibration(BleCharacteristicInfo characteristic)
        {
            var writer = new MemoryStreamWriter(new byte[DefaultDeviceBikeWeight]);
            writer.Write((short) CycleOpsControlPointOpCode.RollDownCalibration);
            writer.Write((byte) CalibrationControl.Cancel);

            return WriteCharacteristic(
                characteristic,
                writer.GetBytes(), BleCharacteristicWriteType.WriteWithResponse, (hw, characteristicInfo, response) =>
                {
                    // set NotCalibrated state by default, but only if we had no Success or Failed before
                    if (calibrationStatus.Status != RollDownCalibrationStatus.Success &&
                        calibrationStatus.Status != RollDownCalibrationStatus.Failed)
                    {
                        calibrationStatus = new KeepSpeedCalibrationStatus(RollDownCalibrationStatus.NotCalibrated);
                    }
                });
        }

        /// <summary>
        /// Only the opcode is sent. The reply handler turns a success reply into Success and any
        /// other status except UnexpectedResult into Failed.
        /// </summary>
        private bool GetCalibrationValue(BleCharacteristicInfo characteristic)
        {
            var writer = new MemoryStreamWriter(new byte[DefaultDeviceBikeWeight]);
            writer.Write((short) CycleOpsControlPointOpCode.GetCalibrationValue);
            return WriteCharacteristic(
                characteristic,
                writer.GetBytes(), BleCharacteristicWriteType.WriteWithResponse, null);
        }

        /// <summary>
        /// Commands are added and the flag is set before CheckAndSetState, because CheckState reads
        /// that flag.
        /// </summary>
        private void CycleOpsControlPointCharacteristicSubscribed(IBleHwInterface hwInterface,
            BleCharacteristicInfo characteristic,
            BleResponse response)
        {
            SetSupportedCommandsByProductType();

            cycleOpsControlPointCharacteristicSubscribed = true;

            CheckAndSetState();
        }

        /// <summary>
        /// Unknown products get no power or sim commands here.
        /// </summary>
        private void SetSupportedCommandsByProductType()
        {
            switch (ProductType)
            {
                case ProductType.DirectDriveTrainer:
                case ProductType.PowerBeam:
                case ProductType.Phantom:
                    AddSupportedCommand(
                        CommandType.SetTargetPower |
                        CommandType.SetSimParameters);
                    break;
                default:
                    break;
            }
        }

        private void CycleOpsControlPointCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic,
            BleResponse<byte[]> response)
        {
            // Parsing yields the status and the value. The pending command for this characteristic
            // is then removed whatever the status. A reply with no pending command is dropped
            // without raising a characteristic change.
            var status = CheckCharacteristicResponse(characteristic, response,
                (info, bleResponse) => new ControlPointValue(bleResponse.Data), out var value);
            var commandWrapper = GetAndRemoveCommand(characteristic);
            var command = commandWrapper?.Command;
            if (command == null)
            {
                return;
            }

            switch (status)
            {
                // An unexpected result leaves the removed command with no success or error call.
                case CommandResponseCode.UnexpectedResult:
                    break;
                case CommandResponseCode.Success:
                    InvokeCharacteristicChanged(value);
                    // A set or get control reply completes the command only when its control type
                    // matches: ManualPower for SetTargetPower, ManualSlope for SetSimParameters.
                    // Any other pairing falls through, clears both cached targets and leaves the
                    // command uncompleted.
                    switch (value.RequestCommand)
                    {
                        case CycleOpsControlPointOpCode.SetControlAndTarget:
                        case CycleOpsControlPointOpCode.GetControlAndTarget:
                            switch (value.RequestControlType)
                            {
                                case ControlType.ManualPower:
                                    if (command.Type == CommandType.SetTargetPower)
                                    {
                                        targetPowerOnDevice = value.PowerParams;
                                        targetSlopeOnDevice = null;
                                        command.InvokeSuccessAction(value.TargetPower);
                                        return;
                                    }

                                    break;
                                case ControlType.ManualSlope:
                                    if (command.Type == CommandType.SetSimParameters)
                                    {
                                        targetPowerOnDevice = null;
                                        targetSlopeOnDevice = value.SlopeParams;
                                        // Reports the slope the device confirmed, not the one
                                        // requested: a -3 request on PowerBeam succeeds with slope
                                        // 0.
                                        command.InvokeSuccessAction(SimModeParamsOnDevice(command));
                                        return;
                                    }

                                    break;
                            }

                            targetSlopeOnDevice = null;
                            targetPowerOnDevice = null;
                            break;
                        case CycleOpsControlPointOpCode.RollDownCalibration:
                            command.InvokeSuccessAction(null);
                            return;
                        // A calibration value reply marks calibration successful but does not
                        // finish the command, since the status was already answered in
                        // SendCommand.
                        case CycleOpsControlPointOpCode.GetCalibrationValue:
                            calibrationStatus = new KeepSpeedCalibrationStatus(RollDownCalibrationStatus.Success);
                            return;
                    }

                    break;
                default:
                    if (value.RequestCommand == CycleOpsControlPointOpCode.GetCalibrationValue)
                    {
                        calibrationStatus = new KeepSpeedCalibrationStatus(RollDownCalibrationStatus.Failed);
                    }

                    // Errors are raised only in these cases. Because && binds before ||, every
                    // failed reply while a SetSimParameters command is pending raises one,
                    // whatever the reply opcode. Other failures drop the command with no error
                    // call.
                    if ((value.RequestCommand == CycleOpsControlPointOpCode.SetControlAndTarget &&
                         command.Type == CommandType.SetTargetPower) ||
                        command.Type == CommandType.SetSimParameters ||
                        value.RequestCommand == CycleOpsControlPointOpCode.RollDownCalibration)
                    {
                        InvokeError(commandWrapper, status);
                    }

                    break;
            }
        }

        /// <summary>
        /// Combines the slope from targetSlopeOnDevice with the request's wind coefficient. It
        /// reads that cache without a null check, so callers need a slope cached first.
        /// </summary>
        private SimModeParameters SimModeParamsOnDevice(Command command)
        {
            command.GetTypedParam(out SimModeParameters param);
            return new SimModeParameters(targetSlopeOnDevice.Slope, param.WindResistanceCoefficient);
        }
    }
}
