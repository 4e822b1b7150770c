/*
 * Keeps the battery level characteristic of a BLE service and reads it as a command. When
 * characteristics are discovered, the matching one is stored, GetBatteryLevel is registered, State
 * is set to Failed or Ready, and a first read is sent at once. SendCommand queues the command
 * against the characteristic before reading it. The read callback takes the queued command back
 * out, parses the byte into a BatteryLevelValue, stores it in Battery and reports the result code
 * and level to the command's action.
 */
using System.Collections.Generic;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.Battery
{
	public class BatteryService : BleService
	{
		private BleCharacteristicInfo batteryLevelCharacteristic;

		/// <summary>
		/// Stays null until the first read succeeds; a failed read leaves the previous value in
		/// place.
		/// </summary>
		public int? Battery { get; private set; }

		internal BatteryService(BleServiceInfo service, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated) : base(service, null, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated, FixType.None)
		{
			//Do nothing
		}

		protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
		{
			response.Data.ForEach(delegate(BleCharacteristicInfo characteristic)
			{
				if (characteristic.MatchGuid(BleApi.Characteristics.BatteryLevel))
				{
					this.batteryLevelCharacteristic = characteristic;
					AddSupportedCommand(CommandType.GetBatteryLevel);
				}
			});
			// CheckState only asks whether the characteristic was found, so a service without it
			// goes to Failed and sends nothing.
			if (!CheckState())
			{
				State = ServiceState.Failed;
				return;
			}
			State = ServiceState.Ready;
			
			// The first read is sent only after State has been set to Ready.
			SendCommand(CommandFactory.GetBatteryLevel());
		}

		protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
		{
			return type == CommandType.GetBatteryLevel ? this.batteryLevelCharacteristic : null;
		}

		public override bool SendCommand(Command command)
		{
			var bleCharacteristicInfo = this.CheckServiceCanSendCommand(command);
			if (bleCharacteristicInfo == null)
			{
				return false;
			}
			if (command.Type == CommandType.GetBatteryLevel)
			{
				// The command must be queued before the read, because the read callback finds it
				// through GetAndRemoveCommand.
				this.AddCommand(bleCharacteristicInfo, command);
				this.ReadCharacteristic(bleCharacteristicInfo, BatteryLevelCharacteristicRead);
				return true;
			}
			return base.SendCommand(command);
		}

		protected override bool CheckState()
		{
			return this.batteryLevelCharacteristic != null;
		}

		private void BatteryLevelCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
		{
			var commandWrapper = GetAndRemoveCommand(characteristic, CommandType.GetBatteryLevel);
			var num = CheckCharacteristicResponse<BatteryLevelValue>(characteristic, response, (BleCharacteristicInfo info, BleResponse<byte[]> bleResponse) => new BatteryLevelValue(response.Data), out var batteryLevelValue);
			if (num == CommandResponseCode.Success)
			{
				this.Battery = batteryLevelValue.BatteryLevel;
				InvokeCharacteristicChanged(batteryLevelValue);
			}
			// On failure batteryLevelValue can be null, so the action gets a null level.
			// commandWrapper is null when no command was queued, and then nothing is invoked.
			commandWrapper?.Command.InvokeAction(num, batteryLevelValue?.BatteryLevel);
		}


	}
}
