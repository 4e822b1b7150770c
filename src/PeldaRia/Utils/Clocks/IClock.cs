/*
 * Abstracts a clock whose current reading is a TimeSpan, not a DateTime.
 */
using System;

namespace PeldaRia.Utils.Clocks
{
	public interface IClock
	{
		TimeSpan Now { get; }
	}
}
