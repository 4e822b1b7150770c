/*
 * Drives the Stages configuration service over a single control characteristic. Discovery finds
 * that characteristic and subscribes to it. Once the subscription completes, SetSystemWeight
 * becomes a supported command and the service state is rechecked. A weight command writes a packet
 * with a write response. The device's reply then arrives through the read callback, which records
 * the confirmed weights and completes the pending command.
 */
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Logging;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ble.StagesCycling
{
    /// <summary>
    /// Stages configuration service: rider and bike weight of the Stages bike, on the characteristic
    /// that also indicates the responses.
    /// </summary>
    public class StagesService : BleService
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Stays null until discovery finds the Stages characteristic, so commands have no target
        /// before then.
        /// </summary>
        private BleCharacteristicInfo controlCharacteristic;
        private bool subscribed;
        /// <summary>
        /// Holds the weights last confirmed by the device. It is null until the first GetSetWeight
        /// reply.
        /// </summary>
        private SystemWeightParams systemWeightOnDevice;

        public StagesService(BleServiceInfo serviceInfo, IDeviceEnvironment settings, IBleHwInterface hwInterface,
            ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated)
            : base(serviceInfo, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated)
        {
        }

        public override bool SendCommand(Command command)
        {
            // A null result means the base class refused the command, and false is returned.
            var characteristic = CheckServiceCanSendCommand(command);
            if (characteristic == null)
            {
                return false;
            }

            if (command.Type == CommandType.SetSystemWeight)
            {
                // Builds the parameters from the current environment weights and hands them to
                // SendSetSystemWeight.
                return ProcessBasicCommand(command, characteristic, () => new SystemWeightParams(settings), SendSetSystemWeight);
            }

            return base.SendCommand(command);
        }

        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            // SetSystemWeight is the only command type mapped to a characteristic.
            return type == CommandType.SetSystemWeight ? controlCharacteristic : null;
        }

        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            controlCharacteristic = response.Data.FirstOrDefault(c => c.MatchGuid(BleApi.Characteristics.StagesRead));
            if (controlCharacteristic == null)
            {
                // Without the control characteristic the service cannot work, so it fails and
                // nothing is subscribed.
                State = ServiceState.Failed;
                return;
            }

            // The same callback handles every value the device sends on this characteristic, both
            // replies and unsolicited values.
            SubscribeCharacteristic(controlCharacteristic, ControlCharacteristicSubscribed, ControlCharacteristicRead);
        }

        protected override bool CheckState()
        {
            // The service counts as ready only after the subscription has completed.
            return subscribed;
        }

        private void ControlCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
        {
            AddSupportedCommand(CommandType.SetSystemWeight);
            subscribed = true;
            CheckAndSetState();
        }

        private bool SendSetSystemWeight(Command command, BleCharacteristicInfo characteristic, SystemWeightParams systemWeightParams)
        {
            // When the device already holds these weights, no packet is written and the command
            // succeeds at once.
            if (systemWeightParams.Equals(systemWeightOnDevice))
            {
                RemoveAndInvokeCommandSuccess(command, characteristic);
                return true;
            }

            return WriteCharacteristic(characteristic, StagesFactory.SetSystemWeightPacket(systemWeightParams), BleCharacteristicWriteType.WriteWithResponse);
        }

        private void ControlCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // Can be null when no command is waiting on this characteristic.
            var commandWrapper = GetAndRemoveCommand(characteristic);
            var result = CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new ControlPointValue(bleResponse.Data), out var value);
            if (result != CommandResponseCode.Success)
            {
                InvokeError(commandWrapper, result);
                return;
            }

            // Listeners are told of the new value before its operation code is checked.
            InvokeCharacteristicChanged(value);

            // For any other operation code, the command taken above gets neither a success nor an
            // error call.
            if (value.OperationCode != OperationCode.GetSetWeight)
            {
                log.Warn(DeviceLogFormatter.Format(characteristic, $"Unexpected operation: {value.OperationCode}"));
                return;
            }

            // The confirmed weights are recorded so that a later identical request can skip the
            // write.
            systemWeightOnDevice = value.SystemWeightParams;
            commandWrapper?.Command.InvokeSuccessAction();
        }
    }
}
