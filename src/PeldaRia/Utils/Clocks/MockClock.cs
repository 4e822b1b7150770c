using System;

namespace PeldaRia.Utils.Clocks
{
	/// <summary>
	/// Implementation of a clock that used to produce mock time values.
	/// May be helpful to use during a complex system tests and to replace actual time values with well-known ones.
	/// </summary>
	public class MockClock : IClock
	{
		/// <summary>
		/// Creates MockClock instance and initializes initialTime to Now property.
		/// </summary>
		public MockClock(TimeSpan initialTime = default(TimeSpan))
		{
			// Defaults to zero.
			Now = initialTime;
		}

		/// <summary>
		/// Never advances on its own; only the constructor and SetTime change it, so tests fix
		/// every reading.
		/// </summary>
		public TimeSpan Now { get; private set; }

		/// <summary>
		/// Replaces clock's Now value.
		/// </summary>
		/// <param name="time">New time.</param>
		public void SetTime(TimeSpan time)
		{
			Now = time;
		}
	} // class MockClock
} // namespace PeldaRia.Utils.Clocks
