using System;

namespace PeldaRia.Utils.Clocks
{
	/// <summary>
	/// Simple clock.
	/// </summary>
	public static class Clock
	{
		/// <summary>
		/// Instance of IClock that acts as time source.
		/// All PeldaRia components that uses IClock expects non-null interface.
		/// </summary>
		public static readonly IClock ClockInstance;

		/// <summary>
		/// Creates one stopwatch clock shared by the whole process. Now counts from the moment
		/// Clock is first used.
		/// </summary>
		static Clock()
		{
			ClockInstance = new ClockDefault();
		}

		public static TimeSpan Now
		{
			get { return ClockInstance.Now; }
		}

		/// <summary>
		/// Negative when time is later than Now.
		/// </summary>
		public static TimeSpan Since(TimeSpan time)
		{
			return Now - time;
		}

		public static double SecondsSince(TimeSpan time)
		{
			return Since(time).TotalSeconds;
		}
	} // class Clock
} // namespace PeldaRia.Utils.Clocks
