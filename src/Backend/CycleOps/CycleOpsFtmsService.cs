/*
 * Extends the FTMS trainer service with a separate path for the system weight command, which goes
 * to a CycleOps characteristic instead of the FTMS control point. Discovery finds that
 * characteristic and subscribes to it, and a finished subscription adds SetSystemWeight to the
 * supported commands. SendCommand writes the weight, and the characteristic's reply completes or
 * fails the pending command. The weight the trainer last confirmed is cached, so an unchanged
 * weight is reported as a success without a write.
 */
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ble.Ftms;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ble.CycleOps
{
    /// <summary>
    /// FTMS of CycleOps trainers, which also take the rider and bike weight on their own characteristic.
    /// </summary>
    public class CycleOpsFtmsService : FtmsService
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private BleCharacteristicInfo systemWeightCharacteristic;
        private SystemWeightParams systemWeightOnDevice;

        /// <summary>
        /// FixType.FtmsFeature7ByteResponse is passed to the base FTMS service, which handles every
        /// other command.
        /// </summary>
        public CycleOpsFtmsService(BleServiceInfo serviceInfo, IDeviceEnvironment settings, IBleHwInterface hwInterface,
            ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated)
            : base(serviceInfo, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated, FixType.FtmsFeature7ByteResponse)
        {
        }

        public override bool SendCommand(Command command)
        {
            if (command.Type != CommandType.SetSystemWeight)
            {
                return base.SendCommand(command);
            }

            // Null when the service cannot take the command now; the command is then refused with
            // false.
            var characteristic = CheckServiceCanSendCommand(command);
            if (characteristic == null)
            {
                return false;
            }

            // The weight parameters are built from the device settings at send time and handed to
            // SendSetSystemWeight.
            return ProcessBasicCommand(command, characteristic, () => new SystemWeightParams(settings), SendSetSystemWeight);
        }

        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            // Null before discovery, and also when the trainer has no weight characteristic.
            return type == CommandType.SetSystemWeight ? systemWeightCharacteristic : base.GetCharacteristicForCommandType(type);
        }

        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            // Looked up before the base runs its own discovery. When the characteristic is
            // missing, the command simply never becomes supported.
            systemWeightCharacteristic = response.Data.FirstOrDefault(c => c.MatchGuid(BleApi.Characteristics.CycleOpsFtmsSystemWeight));
            if (systemWeightCharacteristic != null)
            {
                SubscribeCharacteristic(systemWeightCharacteristic, SystemWeightCharacteristicSubscribed, SystemWeightCharacteristicRead, false);
            }

            base.CharacteristicsDiscovered(response);
        }

        private void SystemWeightCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
        {
            // The response is not inspected: any finished subscription makes the command
            // supported.
            AddSupportedCommand(CommandType.SetSystemWeight);
        }

        private bool SendSetSystemWeight(Command command, BleCharacteristicInfo characteristic, SystemWeightParams systemWeightParams)
        {
            // Compared with the cached device weight, which stays null until a set or read has
            // been confirmed.
            if (systemWeightParams.Equals(systemWeightOnDevice))
            {
                RemoveAndInvokeCommandSuccess(command, characteristic);
                return true;
            }

            var writer = new MemoryStreamWriter();
            // The op code 0x01 is followed by the weight bytes, written with response; the reply
            // comes back through SystemWeightCharacteristicRead, which was registered at
            // subscription.
            writer.Write((byte) SystemWeightCommands.SetSystemWeight);
            writer.Write(systemWeightParams.ByteData);
            return WriteCharacteristic(characteristic, writer.GetBytes(), BleCharacteristicWriteType.WriteWithResponse);
        }

        private void SystemWeightCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // Taken before the response is checked, so a failed reply still clears the pending
            // command. The wrapper can be null when no command is waiting.
            var commandWrapper = GetAndRemoveCommand(characteristic);
            var result = CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new SystemWeightValue(bleResponse.Data), out var value);
            if (result != CommandResponseCode.Success)
            {
                InvokeError(commandWrapper, result);
                return;
            }

            InvokeCharacteristicChanged(value);

            switch (value.Command)
            {
                case SystemWeightCommands.SetSystemWeight:
                    // Caches the parameters that were sent rather than the value's WeightParams.
                    // With no pending command this caches null, so the next set is written again.
                    systemWeightOnDevice = commandWrapper?.Params as SystemWeightParams;
                    commandWrapper?.Command.InvokeSuccessAction();
                    break;
                case SystemWeightCommands.GetSystemWeight:
                    // A read reply only updates the cache and completes no command.
                    systemWeightOnDevice = value.WeightParams;
                    break;
                default:
                    log.Warn(DeviceLogFormatter.Format(characteristic, $"Unexpected system weight response: {value.Command}"));
                    break;
            }
        }
    }
}
