/*
 * Parses a measurement laid out as a flag byte, then an optional 6-byte wheel block (32-bit count
 * and 16-bit time), then an optional 4-byte crank block (two 16-bit fields). Each block is read
 * only when its flag bit is set. A block that is absent leaves its property null.
 */
using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Csc
{
	public class MeasurementValue : SuccessOnlyCharacteristicValue
	{
		public MeasurementFlags Flags { get; }
		public WheelRevolution? WheelRevolution { get; }
		public CrankRevolution? CrankRevolution { get; }

		public MeasurementValue(byte[] data) : base(BleApi.Characteristics.CscMeasurement, data)
		{
			// The allowed lengths match the flag combinations: 1 byte for flags only, 5 with crank
			// only, 7 with wheel only, and 11 with both.
			if (data == null || (data.Length != 1 && data.Length != 5 && data.Length != 7 && data.Length != 11))
			{
				throw new ArgumentException("Invalid data for " + this.Id.ToLogString() + " " + data?.ToHexString() + ".", nameof (data));
			}
			this.Flags = (MeasurementFlags) BitConvertHelper.ToUInt8(data, 0);
			// num is the read offset and starts just after the flag byte.
			var num = 1;
			if (this.Flags.HasFlag(MeasurementFlags.WheelRevolution))
			{
				this.WheelRevolution = new WheelRevolution
				{
					Count = BitConvertHelper.ToUInt32(data, num),
					Time = BitConvertHelper.ToUInt16(data, num + 4)
				};
				// Skipping the 6 wheel bytes makes a following crank block start at offset 7.
				// Without a wheel block it starts at offset 1.
				num += 6;
			}
			if (!this.Flags.HasFlag(MeasurementFlags.CrankRevolution))
			{
				return;
			}
			this.CrankRevolution = new CrankRevolution
			{
				Count = BitConvertHelper.ToUInt16(data, num),
				Time = BitConvertHelper.ToUInt16(data, num + 2)
			};
		}
	}
}
