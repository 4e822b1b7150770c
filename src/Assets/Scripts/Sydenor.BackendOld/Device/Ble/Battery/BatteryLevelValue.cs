/*
 * Parses a one-byte battery percentage. A payload that is not exactly one byte, or a value above
 * 100, throws ArgumentException.
 */
using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Battery
{
	public class BatteryLevelValue : SuccessOnlyCharacteristicValue
	{
		public byte BatteryLevel { get; }

		public BatteryLevelValue(byte[] data) : base(BleApi.Characteristics.BatteryLevel, data)
		{
			if (data == null || data.Length != 1)
			{
				throw new ArgumentException("Invalid data for " + this.Id.ToLogString() + " " + data?.ToHexString() + ".", nameof (data));
			}
			var num = BitConvertHelper.ToUInt8(data, 0);
			// A byte cannot be negative, so only the upper bound of 0–100 needs checking.
			if (num > 100)
			{
				throw new ArgumentException(string.Format("Invalid data value for {0}: {1}, should be <0;100>", this.Id.ToLogString(), num));
			}
			this.BatteryLevel = num;
		}
	}
}
