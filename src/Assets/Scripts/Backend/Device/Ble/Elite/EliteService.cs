/*
 * Drives an Elite trainer over its own characteristics. Discovery binds a brake characteristic for
 * target power and simulation, and a system weight characteristic. SendCommand routes each command
 * through ProcessBasicCommand to a sender that writes only when the value differs from what was
 * last confirmed on the device. The three OnDevice fields hold that confirmed state and are
 * updated in write callbacks. Because simulation depends on weight, a simulation command first
 * sends the current weight when it has changed, and only then writes the simulation packet;
 * commands not handled here fall through to the base service.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Backtrace.Unity;
using Backtrace.Unity.Types;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Logging;
using PeldaRia.Maths;
using UnityEngine;

#endregion

namespace Sydenor.Backend.Device.Ble.Elite
{
    public class EliteService : BleService
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private BleCharacteristicInfo eliteSystemWeightCharacteristic;
        private BleCharacteristicInfo eliteBreakCharacteristic;

        /// <summary>
        /// Last values confirmed written; each is null until its first successful write. Power and
        /// simulation exclude each other: writing one clears the other.
        /// </summary>
        private SystemWeightParams systemWeightOnDevice;
        private PowerParams targetPowerOnDevice;
        private SimModeParams targetSimModeOnDevice;

        public EliteService(BleServiceInfo serviceInfo, IDeviceEnvironment settings, IBleHwInterface hwInterface,
            ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated)
            : base(serviceInfo, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated, FixType.None)
        {
        }

        public override bool SendCommand(Command command)
        {
            // Null when the service cannot take this command, for example when its characteristic
            // was not discovered.
            BleCharacteristicInfo characteristic = CheckServiceCanSendCommand(command);
            if (characteristic == null)
            {
                return false;
            }

            switch (command.Type)
            {
                case CommandType.SetTargetPower:
                    return ProcessBasicCommand<int, PowerParams>(command, characteristic,
                        power => new PowerParams(power), SendTargetPower);

                case CommandType.SetSimParameters:
                    // Weight built from the current settings is compared with the weight last
                    // written. If they differ, the weight is written first and the simulation is
                    // sent from its completion callback, so the simulation always follows the
                    // current weight.
                    if (NeedsSendWeight(systemWeightOnDevice, new SystemWeightParams(settings)))
                    {
                        return SendCommand(CommandFactory.SetSystemWeight(status =>
                        {
                            if (status.IsSuccess)
                            {
                                ProcessSimModeCommand(command, characteristic);
                                return;
                            }

                            // A failed weight write ends the simulation command with that failure
                            // code and no payload.
                            command.InvokeAction(status.ResponseCode, null);
                        }));
                    }

                    // Weight already matches, so the simulation is sent at once.
                    return ProcessSimModeCommand(command, characteristic);

                case CommandType.SetSystemWeight:
                    return ProcessBasicCommand(command, characteristic,
                        () => new SystemWeightParams(settings), SendSetSystemWeight);

                default:
                    return base.SendCommand(command);
            }
        }

        private bool ProcessSimModeCommand(Command command, BleCharacteristicInfo characteristic)
        {
            return ProcessBasicCommand<SimModeParameters, SimModeParams>(command, characteristic,
                simModeParams => new SimModeParams(simModeParams, settings), SendTargetSimulation);
        }

        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            switch (type)
            {
                case CommandType.SetTargetPower:
                case CommandType.SetSimParameters:
                    return eliteBreakCharacteristic;

                case CommandType.SetSystemWeight:
                    return eliteSystemWeightCharacteristic;
            }

            return null;
        }

        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            response.Data.ForEach(characteristic =>
            {
                if (characteristic.MatchGuid(BleApi.Characteristics.EliteSystemWeight))
                {
                    AddSupportedCommand(CommandType.SetSystemWeight);
                    eliteSystemWeightCharacteristic = characteristic;
                    return;
                }

                if (characteristic.MatchGuid(BleApi.Characteristics.EliteBreak))
                {
                    AddSupportedCommand(CommandType.SetTargetPower);

                    // Simulation is offered only when the weight characteristic is also present,
                    // since SetSimParameters may need a weight write first.
                    if (response.Data.Any(info => info.MatchGuid(BleApi.Characteristics.EliteSystemWeight)))
                    {
                        AddSupportedCommand(CommandType.SetSimParameters);
                    }

                    eliteBreakCharacteristic = characteristic;
                    return;
                }

                // The capabilities characteristic is recognised but not used.
                if (characteristic.MatchGuid(BleApi.Characteristics.EliteTrainerCapabilities))
                {
                    return;
                }
            });
            // Without the brake characteristic neither power nor simulation can be sent, so the
            // service fails.
            if (eliteBreakCharacteristic == null)
            {
                State = ServiceState.Failed;
            }
        }


        protected override bool CheckState() =>
            eliteBreakCharacteristic != null;

        /// <summary>
        /// Static Equals is true for two nulls and false when only one is null, so a null on-device
        /// weight always needs a send. Otherwise it uses the params' own Equals.
        /// </summary>
        private static bool NeedsSendWeight(SystemWeightParams actual, SystemWeightParams newValue) =>
            !Equals(actual, newValue);

        private bool SendSetSystemWeight(Command command, BleCharacteristicInfo characteristic,
            SystemWeightParams systemWeightParams)
        {
            if (NeedsSendWeight(systemWeightOnDevice, systemWeightParams))
            {
                // Written with response so the callback runs once the device has acknowledged;
                // only then is the weight recorded as on the device.
                return WriteCharacteristic(characteristic, EliteFactory.SetSystemWeightPacket(systemWeightParams),
                    BleCharacteristicWriteType.WriteWithResponse,
                    (hw, info, response) =>
                    {
                        systemWeightOnDevice = systemWeightParams;
                        // Completes the command only if it is the one queued for this
                        // characteristic; otherwise the command is left alone and a warning is
                        // logged once.
                        if (command != null && command == GetAndRemoveCommand(characteristic)?.Command)
                        {
                            command.InvokeSuccessAction(null);
                        }
                        else
                        {
                            log.Once(this)?.Warn("EliteService Mismatch command send weight");
                        }
                    });
            }

            // Weight unchanged: no write is made and the command succeeds at once.
            RemoveAndInvokeCommandSuccess(command, characteristic);
            return true;
        }

        private bool SendTargetPower(Command command, BleCharacteristicInfo characteristic,
            PowerParams powerParams)
        {
            if (NeedsSendResistance(targetPowerOnDevice, powerParams))
            {
                return WriteControlResistance(characteristic, EliteFactory.SetPowerPacket(powerParams),
                    (hw, info, response) =>
                    {
                        targetPowerOnDevice = powerParams;
                        // Clearing the simulation state forces the next simulation command to be
                        // written even if its values equal the last ones.
                        targetSimModeOnDevice = null;
                        command.InvokeSuccessAction(targetPowerOnDevice?.Power);
                    });
            }

            // Target unchanged: succeeds without writing and reports the power already on the
            // device.
            RemoveAndInvokeCommandSuccess(command, characteristic, targetPowerOnDevice?.Power);
            return true;
        }

        private bool SendTargetSimulation(Command command, BleCharacteristicInfo characteristic,
            SimModeParams simModeParams)
        {
            if (NeedsSendResistance(targetSimModeOnDevice, simModeParams))
            {
                return WriteControlResistance(characteristic, EliteFactory.SetSimPacket(simModeParams),
                    (hw, info, response) =>
                    {
                        // Clearing the power state forces the next power command to be written
                        // again.
                        targetPowerOnDevice = null;
                        targetSimModeOnDevice = simModeParams;
                        command.InvokeSuccessAction(SimModeParamsOnDevice());
                    });
            }

            RemoveAndInvokeCommandSuccess(command, characteristic, SimModeParamsOnDevice());
            return true;
        }

        /// <summary>
        /// Reports the slope and wind resistance coefficient held in the last simulation written.
        /// </summary>
        private SimModeParameters SimModeParamsOnDevice()
        {
            return new SimModeParameters(targetSimModeOnDevice.Slope,
                targetSimModeOnDevice.WindResistanceCoefficient);
        }
    }
}
