/*
 * Turns two successive cumulative revolution snapshots into revolutions per second by dividing the
 * count difference by the time difference in seconds. The wheel uses a tick rate given by the
 * caller, while the crank uses a fixed 1024 ticks per second.
 */
using System;

namespace Sydenor.Backend.Device.Ble.Characteristic
{
	public static class BleMathHelper
	{
		public static double WheelFrequency(WheelRevolution? lastWheelRevolution, WheelRevolution? newWheelRevolution, uint timeResolution)
		{
			return WheelRevolution.ComputeValue(lastWheelRevolution, newWheelRevolution, delegate(WheelRevolution lastValue, WheelRevolution newValue)
			{
				var value = newValue - lastValue;
				// Example: count difference 3 over 2048 ticks at 1024 per second gives 3 / 2 = 1.5
				// revolutions per second.
				return value.Count / ((double) value.Time / timeResolution);
			});
		}

		public static double CrankFrequency(CrankRevolution? lastCrankRevolutions, CrankRevolution? newCrankRevolutions)
		{
			return CrankRevolution.ComputeValue(lastCrankRevolutions, newCrankRevolutions, (CrankRevolution lastValue, CrankRevolution newValue) => 
				(double) ((newValue - lastValue).Count) / ((newValue - lastValue).Time / 1024d));
		}
	}
}
