/*
 * Parses a one-byte sensor location. A payload that is not exactly one byte throws. Any byte value
 * is cast straight to the SensorLocation enum.
 */
using System;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Characteristic
{
	public class SensorLocationValue : SuccessOnlyCharacteristicValue
	{
		public SensorLocation SensorLocation { get; }
		public SensorLocationValue(byte[] data) : base(BleApi.Characteristics.SensorLocation, data)
		{
			if (data == null || data.Length != 1)
			{
				throw new ArgumentException("Invalid data for " + this.Id.ToLogString() + " " + data?.ToHexString() + ".", nameof (data));
			}
			this.SensorLocation = (SensorLocation) BitConvertHelper.ToUInt8(data, 0);
		}
	}
}
