using System;

namespace Sydenor.Backend.Device.Ble.Csc
{
	/// <summary>
	/// CSC Feature (0x2A5C) bits.
	/// </summary>
	[Flags]
	public enum FeatureFlags : ushort
	{
		WheelRevolution = 1,
		CrankRevolution = 2
	}
}
