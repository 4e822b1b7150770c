/*
 * Sends target power and slope simulation to a bike trainer's BLE control point characteristic.
 * SendCommand first asks the base class whether the command can be sent. It then routes these two
 * command types through ProcessBasicCommand to SendTargetPower or SendTargetSimulation, and passes
 * any other type to the base class. CharacteristicsDiscovered must find the control point before
 * CheckState reports ready. The two "on device" fields cache the last value whose write succeeded,
 * and a write is skipped when NeedsSendResistance finds no change.
 */
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Logging;
using Sydenor.UI.Device;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ble.LorvaVo
{
    /// <summary>
    /// LorvaVo ST bike service: target power and simulation (slope) written to its control point.
    /// </summary>
    public class LorvaVoService : BleService
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Stays null until discovery finds a matching characteristic; both supported commands
        /// write to it.
        /// </summary>
        private BleCharacteristicInfo controlPointCharacteristic;

        /// <summary>
        /// A successful write in one mode clears the other field, so after any write at most one of
        /// these two is set.
        /// </summary>
        private PowerParams targetPowerOnDevice;
        private SimModeParams targetSimModeOnDevice;

        public LorvaVoService(BleServiceInfo serviceInfo, IDeviceEnvironment settings, IBleHwInterface hwInterface,
            ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated)
            : base(serviceInfo, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated)
        {
        }

        public override bool SendCommand(Command command)
        {
            // A null result means the command cannot be sent, and false is returned without
            // writing anything.
            var characteristic = CheckServiceCanSendCommand(command);
            if (characteristic == null)
            {
                return false;
            }

            switch (command.Type)
            {
                case CommandType.SetTargetPower:
                    // The command's int payload is wrapped in PowerParams before SendTargetPower
                    // runs.
                    return ProcessBasicCommand<int, PowerParams>(command, characteristic,
                        power => new PowerParams(power), SendTargetPower);

                case CommandType.SetSimParameters:
                    // The simulation parameters are combined with the device settings when
                    // building the SimModeParams.
                    return ProcessBasicCommand<SimModeParameters, SimModeParams>(command, characteristic,
                        simModeParams => new SimModeParams(simModeParams, settings), SendTargetSimulation);

                default:
                    return base.SendCommand(command);
            }
        }

        /// <summary>
        /// Both commands share the control point; any other type yields null.
        /// </summary>
        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            switch (type)
            {
                case CommandType.SetTargetPower:
                case CommandType.SetSimParameters:
                    return controlPointCharacteristic;
            }

            return null;
        }

        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            // If no characteristic matches, the service is marked Failed and no commands are
            // registered as supported.
            controlPointCharacteristic = response.Data.FirstOrDefault(c => c.MatchGuid(BleApi.Characteristics.LorvaVoStControlPoint));
            if (controlPointCharacteristic == null)
            {
                log.Warn(DeviceLogFormatter.Format(ServiceInfo, "Missing LorvaVo control point characteristic"));
                State = ServiceState.Failed;
                return;
            }

            AddSupportedCommand(CommandType.SetTargetPower | CommandType.SetSimParameters);
        }

        protected override bool CheckState()
        {
            return controlPointCharacteristic != null;
        }

        private bool SendTargetPower(Command command, BleCharacteristicInfo characteristic, PowerParams powerParams)
        {
            if (NeedsSendResistance(targetPowerOnDevice, powerParams))
            {
                return WriteControlResistance(characteristic, LorvaVoFactory.SetPowerPacket(powerParams),
                    (hw, info, response) =>
                    {
                        // Runs only after the write response; clearing the simulation cache makes
                        // a later slope command always be written again.
                        targetPowerOnDevice = powerParams;
                        targetSimModeOnDevice = null;
                        RemoveAndInvokeCommandSuccess(command, characteristic, targetPowerOnDevice.Power);
                    });
            }

            // No write is needed, so the command completes at once with the cached power, or null
            // if none is cached.
            RemoveAndInvokeCommandSuccess(command, characteristic, targetPowerOnDevice?.Power);
            return true;
        }

        private bool SendTargetSimulation(Command command, BleCharacteristicInfo characteristic, SimModeParams simModeParams)
        {
            if (NeedsSendResistance(targetSimModeOnDevice, simModeParams))
            {
                return WriteControlResistance(characteristic, LorvaVoFactory.SetSlopePacket(simModeParams),
                    (hw, info, response) =>
                    {
                        // Clearing the power cache makes a later power command always be written
                        // again.
                        targetPowerOnDevice = null;
                        targetSimModeOnDevice = simModeParams;
                        RemoveAndInvokeCommandSuccess(command, characteristic, SimModeParamsOnDevice());
                    });
            }

            RemoveAndInvokeCommandSuccess(command, characteristic, SimModeParamsOnDevice());
            return true;
        }

        /// <summary>
        /// Copies slope and wind resistance coefficient from the cached simulation target into the
        /// value reported as the command result.
        /// </summary>
        private SimModeParameters SimModeParamsOnDevice()
        {
            return new SimModeParameters(targetSimModeOnDevice.Slope, targetSimModeOnDevice.WindResistanceCoefficient);
        }
    }
}
