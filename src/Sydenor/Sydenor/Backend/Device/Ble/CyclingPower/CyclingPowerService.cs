/*
 * Drives a cycling power sensor's GATT service. When characteristics are discovered, it reads the
 * feature and sensor location values, subscribes to measurement and control point notifications,
 * and keeps the control point for crank length commands. The feature read decides which
 * capabilities and commands are advertised. The service counts as ready only after that read has
 * succeeded and the measurement subscription has completed. Each measurement notification records
 * power and, when its flags say so, speed, cadence and pedal balance. Speed and cadence are
 * derived against the previous wheel and crank samples held in fields, and control point replies
 * are paired with the pending command taken for that characteristic.
 */
using System;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using JetBrains.Annotations;
using PeldaRia.Logging;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Logging;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    // Reference: https://www.bluetooth.com/specifications/gatt/viewer?attributeXmlFile=org.bluetooth.service.cycling_power.xml

    public class CyclingPowerService : BleService
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Ticks per second of the wheel event time, passed to the frequency helper for speed; the
        /// crank frequency call passes no resolution.
        /// </summary>
        private const uint WheelRevolutionTimeResolution = 2048;

        /// <summary>
        /// Needs both the logger's debug level and the service-specific setting; it is the debug
        /// switch for the warn-once logging in speed and cadence handling.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && Settings.AppConfig.DebugBleCpService;

        /// <summary>
        /// Stays null until the sensor location characteristic has been read successfully.
        /// </summary>
        public SensorLocation? SensorLocation;

        /// <summary>
        /// Copied from the feature flags when they are read and left at its default before that.
        /// </summary>
        public DistributeSystemSupport DistributeSystemSupport;

        /// <summary>
        /// Both this and subscribed must be true for CheckState to report the service usable; each
        /// is set by its own callback in either order.
        /// </summary>
        private bool featureRead;

        private bool subscribed;

        /// <summary>
        /// Null until discovery finds the control point, so crank length commands have no
        /// characteristic before then.
        /// </summary>
        private BleCharacteristicInfo controlPointCharacteristic;

        /// <summary>
        /// Previous wheel sample, the baseline for the next speed value; null before the first
        /// notification with wheel data.
        /// </summary>
        private WheelRevolution? lastWheelRevolution;

        /// <summary>
        /// Previous crank sample, the baseline for the next cadence value; null before the first
        /// notification with crank data.
        /// </summary>
        private CrankRevolution? lastCrankRevolution;

        internal CyclingPowerService(BleServiceInfo service, IDeviceEnvironment settings, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated, FixType fixesToApply) : base(service, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated, fixesToApply)
        {
        }

        protected override bool CheckState()
        {
            return featureRead && subscribed;
        }

        public override bool SendCommand(Command command)
        {
            // A null result rejects the command with false before any packet is built.
            var characteristic = CheckServiceCanSendCommand(command);

            if (characteristic == null)
            {
                return false;
            }

            // Request sends a fixed packet, while set first converts the command's double argument
            // into CrankLengthParams for the packet builder.
            switch (command.Type)
            {
                case CommandType.RequestCrankLength:
                    return ProcessBasicCommand(command, characteristic, SendGetCrankLength);

                case CommandType.SetCrankLength:
                    return ProcessBasicCommand<double, CrankLengthParams>(command, characteristic, (d) => new CrankLengthParams(d), SendSetCrankLength);

                default:
                    // Every other command type goes to the base service's handling.
                    return base.SendCommand(command);
            }
        }

        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            // Both crank length commands share the control point, which is still null if discovery
            // has not found it.
            if ((type == CommandType.RequestCrankLength) || (type == CommandType.SetCrankLength))
            {
                return controlPointCharacteristic;
            }

            return null;
        }

        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            // Routes each discovered characteristic by its UUID; return inside the lambda only
            // ends that item, and unmatched characteristics are ignored.
            response.Data.ForEach(characteristic =>
            {
                if (characteristic.MatchGuid(BleApi.Characteristics.CyclingPowerFeature))
                {
                    ReadCharacteristic(characteristic, CyclingPowerFeatureCharacteristicRead);
                    return;
                }

                if (characteristic.MatchGuid(BleApi.Characteristics.CyclingPowerMeasurement))
                {
                    // Completion of this subscription is what sets subscribed, and every
                    // notification goes to the measurement handler.
                    SubscribeCharacteristic(characteristic, CyclingPowerMeasurementCharacteristicSubscribed, CyclingPowerMeasurementCharacteristicRead, true);
                    return;
                }

                if (characteristic.MatchGuid(BleApi.Characteristics.CyclingPowerControlPoint))
                {
                    // Stored before subscribing so commands can be written to it; replies arrive
                    // through the notification handler, so no completion callback is passed.
                    controlPointCharacteristic = characteristic;

                    SubscribeCharacteristic(characteristic, null, CyclingPowerControlPointCharacteristicRead, false);
                    return;
                }

                if (characteristic.MatchGuid(BleApi.Characteristics.SensorLocation))
                {
                    ReadCharacteristic(characteristic, SensorLocationCharacteristicRead);
                    return;
                }
            });
        }

        private bool SendGetCrankLength(BleCharacteristicInfo characteristic)
        {
            return WriteCharacteristic(characteristic, CyclingPowerFactory.RequestCrankLengthPacket(), BleCharacteristicWriteType.WriteWithResponse);
        }

        private bool SendSetCrankLength([NotNull] Command command, BleCharacteristicInfo characteristic, CrankLengthParams crankLength)
        {
            return WriteCharacteristic(characteristic, CyclingPowerFactory.SetCrankLengthPacket(crankLength), BleCharacteristicWriteType.WriteWithResponse);
        }

        private void CyclingPowerFeatureCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // A non-success check or decode result puts the service in Failed and leaves
            // featureRead false, unlike measurement and location reads, which are only dropped.
            if (CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new FeatureValue(response.Data), out var feature) != CommandResponseCode.Success)
            {
                State = ServiceState.Failed;

                return;
            }

            if (feature.SupportsPedalBalance)
            {
                // Balance registers no device source type, while speed and cadence name the source
                // they are derived from.
                CheckAndAddCapabilities(SydenorAttribute.PowerBalance, DeviceSourceType.None);
            }

            if (feature.SupportsSpeed)
            {
                CheckAndAddCapabilities(SydenorAttribute.Speed, DeviceSourceType.CyclingSpeedToPower);
            }

            if (feature.SupportsCadence)
            {
                CheckAndAddCapabilities(SydenorAttribute.Cadence, DeviceSourceType.CyclingCadence);
            }

            if (feature.SupportsCrankLength)
            {
                // Both crank length commands are enabled together through one combined flag value.
                AddSupportedCommand(CommandType.RequestCrankLength | CommandType.SetCrankLength);
            }

            DistributeSystemSupport = feature.DistributeSystemSupport;

            InvokeCharacteristicChanged(feature);

            // Set after all capabilities and commands are registered, so the state check that
            // follows sees them.
            featureRead = true;

            CheckAndSetState();
        }

        private void CyclingPowerMeasurementCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
        {
            // Power is advertised as soon as the subscription completes, before any measurement
            // arrives.
            CheckAndAddCapabilities(SydenorAttribute.Power, DeviceSourceType.CyclingPower);

            subscribed = true;

            CheckAndSetState();
        }

        private void CyclingPowerControlPointCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // Taken before the response is checked, so a waiting command is removed even when the
            // reply is an error; it is null when nothing was waiting.
            CommandWrapper cwrapper = GetAndRemoveCommand(characteristic);

            var result = CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new ControlPointValue(bleResponse.Data), out var value);

            if (result != CommandResponseCode.Success)
            {
                InvokeError(cwrapper, result);

                return;
            }

            // Listeners get the decoded value even when no command is waiting.
            InvokeCharacteristicChanged(value);

            if (cwrapper?.Command == null)
            {
                return;
            }

            switch (cwrapper.Command.Type)
            {
                case CommandType.RequestCrankLength:
                    // A reply completes the waiting command only if it echoes that command's op
                    // code; both cases hand back the crank length carried in the reply.
                    if (value.RequestOpCode == ControlPointOpCodes.RequestCrankLength)
                    {
                        cwrapper.Command.InvokeAction(CommandResponseCode.Success, value.CrankLength.CrankLength);
                        return;
                    }

                    break;

                case CommandType.SetCrankLength:
                    if (value.RequestOpCode == ControlPointOpCodes.SetCrankLength)
                    {
                        cwrapper.Command.InvokeAction(CommandResponseCode.Success, value.CrankLength.CrankLength);
                        return;
                    }

                    break;
            }

            // Reached when the op code doesn't match the waiting command or the command is of
            // another type; the command then fails with UnexpectedResult.
            log.Warn(DeviceLogFormatter.Format(characteristic, $"Unexpected command type: {cwrapper.Command.Type} " + $"and request op code: {value.RequestOpCode}"));

            InvokeError(cwrapper, CommandResponseCode.UnexpectedResult);
        }

        private void CyclingPowerMeasurementCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // Undecodable notifications are dropped without touching state or the stored
            // revolution baselines.
            if (CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new MeasurementValue(bleResponse.Data), out var value) != CommandResponseCode.Success)
            {
                return;
            }

            // Power is recorded for every valid notification, while the other values depend on the
            // flags.
            RecordValue(SydenorAttribute.Power, value.Power);

            HandleSpeed(characteristic, value);

            HandleCadence(characteristic, value);

            HandlePowerBalance(value);

            InvokeCharacteristicChanged(value);
        }

        private void HandleSpeed(BleCharacteristicInfo characteristic, MeasurementValue value)
        {
            if (!value.Flags.HasFlag(MeasurementFlags.WheelRevolutionDataPresent))
            {
                return;
            }

            CheckAndAddCapabilities(SydenorAttribute.Speed, DeviceSourceType.CyclingSpeedToPower, true);

            try
            {
                // Frequency comes from the previous and current samples; for example, 8
                // revolutions per second times a circumference of 2.1 gives 16.8 per second in the
                // circumference's unit.
                var wheelFrequency = BleMathHelper.WheelFrequency(lastWheelRevolution, value.WheelRevolution, WheelRevolutionTimeResolution);

                // A NaN result is not recorded, but the sample still becomes the new baseline.
                if (!double.IsNaN(wheelFrequency))
                {
                    RecordValue(SydenorAttribute.Speed, wheelFrequency * settings.WheelCircumference);
                }

                lastWheelRevolution = value.WheelRevolution;
            }
            catch (ArgumentException e)
            {
                // An ArgumentException from the helper keeps the old baseline and logs both
                // samples under a fixed key.
                log.WarnOnceOrDebug(e, Debug, () => DeviceLogFormatter.Format(characteristic, "Invalid values to count: Speed, " + $"Last value: {lastWheelRevolution} " + $"New Value: {value.WheelRevolution}"), characteristic, "InvalidCyclingPowerServiceSpeedRevolution");
            }
        }

        private void HandleCadence(BleCharacteristicInfo characteristic, MeasurementValue value)
        {
            if (!value.Flags.HasFlag(MeasurementFlags.CrankRevolutionDataPresent))
            {
                return;
            }

            CheckAndAddCapabilities(SydenorAttribute.Cadence, DeviceSourceType.CyclingCadence, true);

            try
            {
                var crankFrequency = BleMathHelper.CrankFrequency(lastCrankRevolution, value.CrankRevolution);

                if (!double.IsNaN(crankFrequency))
                {
                    // Revolutions per second times 60 gives revolutions per minute; for example,
                    // 1.5 becomes 90.
                    RecordValue(SydenorAttribute.Cadence, crankFrequency * 60d);
                }

                // Updated only when the helper did not throw, so a rejected sample never becomes
                // the baseline.
                lastCrankRevolution = value.CrankRevolution;
            }
            catch (ArgumentException e)
            {
                log.WarnOnceOrDebug(e, Debug, () => DeviceLogFormatter.Format(characteristic, "Invalid values to count: Cadence, " + $"Last value: {lastCrankRevolution} " + $"New Value: {value.CrankRevolution}"), characteristic, "InvalidCyclingPowerServiceCadenceRevolution");
            }
        }

        private void HandlePowerBalance(MeasurementValue value)
        {
            if (!value.Flags.HasFlag(MeasurementFlags.PedalPowerBalancePresent))
            {
                return;
            }

            CheckAndAddCapabilities(SydenorAttribute.PowerBalance, DeviceSourceType.None, true);

            // A null balance is still recorded, as NaN, instead of being skipped.
            if (value.PedalBalance == null)
            {
                // Invalid or unknown
                RecordValue(SydenorAttribute.PowerBalance, double.NaN);
            }
            else
            {
                // A balance referenced to the left pedal is mirrored, so 48 becomes 52; any other
                // reference is recorded as sent.
                if (value.PedalPowerBalanceReference == PedalPowerBalanceReference.Left)
                {
                    RecordValue(SydenorAttribute.PowerBalance, 100 - value.PedalBalance.Value);
                }
                else
                {
                    RecordValue(SydenorAttribute.PowerBalance, value.PedalBalance.Value);
                }
            }
        }

        private void SensorLocationCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            if (CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new SensorLocationValue(bleResponse.Data), out var value) != CommandResponseCode.Success)
            {
                return;
            }

            InvokeCharacteristicChanged(value);

            // Stored only after a successful decode, and after listeners have been notified.
            SensorLocation = value.SensorLocation;
        }
    }
}
