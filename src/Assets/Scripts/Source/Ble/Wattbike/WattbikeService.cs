/*
 * Drives one Wattbike BLE service. The constructor picks the model from the service UUID.
 * Characteristic discovery finds the write and read characteristics, subscribes to reads and sends
 * an init packet. Only after the init write succeeds does the service expose SetSystemWeight and
 * report ready through CheckState. Weight commands build params from the device environment and
 * are written only when they differ from the last value written; otherwise the command completes
 * immediately.
 */
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using System;
using System.Linq;

namespace Sydenor.Backend.Device.Ble.Wattbike {
	public class WattbikeService : BleService {
		private static readonly NLogger log = SydenorLogger.GetLogger();
		private BleCharacteristicInfo writeCharacteristic;
		private BleCharacteristicInfo readCharacteristic;
		private SystemWeightParams systemWeightOnDevice;
		private readonly Model model;
		private bool initialized;

		private static bool Debug => log.IsDebugEnabled && AppConfig.DebugBleWattbike;

		public WattbikeService(BleServiceInfo serviceInfo, IDeviceEnvironment deviceEnvironment, IBleHwInterface bleHwInterface,
							   ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated)
				: base(serviceInfo, deviceEnvironment, bleHwInterface, serviceStateChanged, serviceCapabilitiesUpdated) {
			if (Debug) {
				log.Debug(DeviceLogFormatter.Format(serviceInfo, "Initializing service"));
			}

			// Only these two models are chosen here: Atom gives Atom0X1A and Atom X gives
			// AtomX0X1E, and any other service throws.
			if (serviceInfo.MatchGuid(BleApi.Services.WattbikeAtom)) {
				model = Model.Atom0X1A;
			} else if (serviceInfo.MatchGuid(BleApi.Services.WattbikeAtomX)) {
				model = Model.AtomX0X1E;
			} else {
				throw new ArgumentException($"Service must be one of {BleApi.Services.WattbikeAtom.ToLogString()} or {BleApi.Services.WattbikeAtomX.ToLogString()}");
			}
		}

		public override bool SendCommand(Command command) {
			// A null characteristic ends the command with false; only SetSystemWeight is handled
			// here, and every other type goes to the base.
			var characteristic = CheckServiceCanSendCommand(command);
			if (characteristic == null) {
				return false;
			}

			if (command.Type == CommandType.SetSystemWeight) {
				// The factory lambda reads user and bike weight from the current settings when
				// building the params.
				return ProcessBasicCommand(command, characteristic,
					() => new SystemWeightParams(settings),
					SendSetSystemWeight);
			}

			return base.SendCommand(command);
		}

		protected override void CharacteristicsDiscovered(BleResponse<System.Collections.Generic.List<BleCharacteristicInfo>> response) {
			writeCharacteristic = response.Data.FirstOrDefault(info => info.MatchGuid(BleApi.Characteristics.WattbikeAtomWrite) ||
																	   info.MatchGuid(BleApi.Characteristics.WattbikeAtomXWrite));
			readCharacteristic = response.Data.FirstOrDefault(info => info.MatchGuid(BleApi.Characteristics.WattbikeAtomRead) ||
																	  info.MatchGuid(BleApi.Characteristics.WattbikeAtomXRead));

			// The read subscription is made even when no write characteristic exists. A missing
			// write characteristic marks the service Failed, yet SendInit is still attempted, and
			// a false return from it also marks failure.
			SubscribeCharacteristic(readCharacteristic, ReadCharacteristicSubscribed, ReadCharacteristicRead, true);
			if (writeCharacteristic == null) {
				State = ServiceState.Failed;
			}

			if (!SendInit()) {
				State = ServiceState.Failed;
			}
		}

		protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type) {
			// Only the weight command has a characteristic; every other type gets null.
			if (type == CommandType.SetSystemWeight) {
				return writeCharacteristic;
			}

			return null;
		}

		protected override bool CheckState() {
			// The service is ready only once the init packet's write response reported success.
			return initialized;
		}

		private bool SendInit() {
			return WriteCharacteristicRaw(writeCharacteristic, WattbikeFactory.InitPacket(model),
				BleCharacteristicWriteType.WriteWithResponse,
				(IBleHwInterface hw, BleCharacteristicInfo info, BleResponse<BleCharacteristicWriteType> response) => {
					// On success, SetSystemWeight becomes available and the state is recomputed; a
					// failed response marks the service Failed.
					if (response.IsSuccess) {
						AddSupportedCommand(CommandType.SetSystemWeight);
						initialized = true;
						CheckAndSetState();
					} else {
						State = ServiceState.Failed;
					}
				});
		}

		private static bool NeedsSendWeight(SystemWeightParams actual, SystemWeightParams newValue) {
			// Equality comes from SystemWeightParams; before any write the stored value is null,
			// so any non-null new value counts as different.
			return !Equals(actual, newValue);
		}

		private bool SendSetSystemWeight(Command command, BleCharacteristicInfo characteristic, SystemWeightParams systemWeightParams) {
			if (NeedsSendWeight(systemWeightOnDevice, systemWeightParams)) {
				return WriteCharacteristic(characteristic, WattbikeFactory.SetSystemWeightPacket(model, systemWeightParams),
					BleCharacteristicWriteType.WriteWithResponse, (IBleHwInterface hw, BleCharacteristicInfo info,
																   BleResponse<BleCharacteristicWriteType> response) => {
						// The weight is recorded as on-device whenever this callback runs, without
						// checking response success.
						systemWeightOnDevice = systemWeightParams;
						// The pending command removed for this characteristic must be this same
						// command; on a mismatch it is logged and the success action is not run.
						if (command == null || command != GetAndRemoveCommand(characteristic)?.Command) {
							if (Debug) {
								log.Debug($"{DeviceLogFormatter.ToLogString(characteristic)} / Mismatch command send weight");
							} else {
								log.Once(this)?.Warn($"{DeviceLogFormatter.ToLogString(characteristic)} / Mismatch command send weight");
							}

							return;
						}

						command.InvokeSuccessAction();
					});
			}

			// When the device already holds this weight, nothing is written and the command
			// completes successfully at once.
			RemoveAndInvokeCommandSuccess(command, characteristic);
			return true;
		}

		private void ReadCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response) {
		}

		private void ReadCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic,
											BleResponse<byte[]> response) {
		}
	}
}
