using System;

namespace Sydenor.Backend.Device.Ble.Csc
{
	/// <summary>
	/// CSC Measurement (0x2A5B) flags.
	/// </summary>
	[Flags]
	public enum MeasurementFlags : byte
	{
		WheelRevolution = 1,
		CrankRevolution = 2
	}
}
