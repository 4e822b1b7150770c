/*
 * Holds a crank snapshot: a 16-bit cumulative revolution count and a 16-bit last-event time.
 * Subtraction casts both results back to ushort, so a counter that rolled over still gives a small
 * positive difference. ComputeValue returns NaN when either snapshot or the delegate is missing,
 * or when nothing changed. It runs the delegate when the time moved, and throws when the count
 * changed but the time did not.
 */
using System;

namespace Sydenor.Backend.Device.Ble.Characteristic
{
	public struct CrankRevolution
	{
		public static CrankRevolution operator -(CrankRevolution obj1, CrankRevolution obj2)
		{
			// Wraparound example: Count 2 minus 65534 is -65532, which cast to ushort gives 4.
			return new CrankRevolution
			{
				Count = (ushort) (obj1.Count - obj2.Count),
				Time = (ushort) (obj1.Time - obj2.Time)
			};
		}

		public const ushort MaxCount = 65535;
		public const ushort MaxTime = 65535;
		public ushort Count;

		public ushort Time;

		public static double ComputeValue(CrankRevolution? lastValue, CrankRevolution? newValue, Func<CrankRevolution, CrankRevolution, double> validValueComputation)
		{
			if (!newValue.HasValue || !lastValue.HasValue || validValueComputation == null)
			{
				return double.NaN;
			}
			if (newValue.Value.Time != lastValue.Value.Time)
			{
				return validValueComputation(lastValue.Value, newValue.Value);
			}
			if (newValue.Value.Count == lastValue.Value.Count)
			{
				return double.NaN;
			}
			throw new ArgumentException("CrankRevolution Count changed but Time remain same -> strange behaviour");
		}

		public override string ToString()
		{
			return $"Time: {this.Time}, Count: {this.Count}";
		}
	}
}
