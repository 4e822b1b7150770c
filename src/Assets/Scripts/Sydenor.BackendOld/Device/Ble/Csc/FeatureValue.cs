/*
 * Parses the two-byte feature bitmask read as a 16-bit value from offset 0. Any other length
 * throws. SupportsSpeed and SupportsCadence test the wheel and crank revolution bits of that mask.
 */
using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Csc
{
	public class FeatureValue : SuccessOnlyCharacteristicValue
	{
		private readonly FeatureFlags flags;

		public bool SupportsSpeed => this.flags.HasFlag(FeatureFlags.WheelRevolution);
		public bool SupportsCadence => this.flags.HasFlag(FeatureFlags.CrankRevolution);

		public FeatureValue(byte[] data) : base(BleApi.Characteristics.CscFeature, data)
		{
			if (data == null || data.Length != 2)
			{
				throw new ArgumentException("Invalid data for " + Id.ToLogString() + " " + data?.ToHexString() + ".", nameof (data));
			}
			this.flags = (FeatureFlags) BitConvertHelper.ToUInt16(data, 0);
		}
	}
}
