/*
 * Holds a wheel snapshot: a 32-bit cumulative revolution count and a 16-bit last-event time.
 * Subtraction wraps both fields, Count through unsigned arithmetic and Time through the ushort
 * cast. ComputeValue returns NaN when either snapshot is missing or nothing changed, runs the
 * delegate when the time moved, and throws when the count changed at the same time.
 */
using System;

namespace Sydenor.Backend.Device.Ble.Characteristic
{
	public struct WheelRevolution
	{
		public static WheelRevolution operator -(WheelRevolution obj1, WheelRevolution obj2)
		{
			return new WheelRevolution
			{
				Count = obj1.Count - obj2.Count,
				Time = (ushort) (obj1.Time - obj2.Time)
			};
		}

		public const uint MaxCount = 4294967295u;
		public const ushort MaxTime = 65535;
		public uint Count;

		public ushort Time;

		public static double ComputeValue(WheelRevolution? lastValue, WheelRevolution? newValue, Func<WheelRevolution, WheelRevolution, double> validValueComputation)
		{
			if (!newValue.HasValue || !lastValue.HasValue)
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
			throw new ArgumentException("WheelRevolution Count changed but Time remain same -> strange behaviour");
		}

		public override string ToString()
		{
			return $"Time: {this.Time}, Count: {this.Count}";
		}
	}
}
