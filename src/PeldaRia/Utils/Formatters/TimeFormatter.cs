/*
 * Extension method that turns a number of seconds into display text in one of several TimeFormat
 * styles. Most styles use TimeSpan custom format strings through FormatInternal, and a few hand
 * longer intervals on to other styles. Unknown styles return null.
 */
using System;
using System.Globalization;

namespace PeldaRia.Utils.Formatters
{
	public static class TimeFormatter
	{
		public static string Format(this double interval, TimeFormat formatType)
		{
			TimeSpan timeSpan = TimeSpan.FromSeconds(interval);
			switch (formatType)
			{
			case TimeFormat.Style1:
				// "hh" is only the hours component, so days are not shown: 90000 seconds formats
				// as 01:00:00.
				return FormatInternal(timeSpan, "hh\\:mm\\:ss");
			case TimeFormat.Style2:
				return FormatInternal(timeSpan, "h\\:mm\\:ss");
			case TimeFormat.Style3:
				// Under an hour, the hours are dropped, so 75 seconds gives 1:15; longer values
				// use Style2, for example 3725 gives 1:02:05.
				if (timeSpan.TotalHours < 1.0)
				{
					return FormatInternal(timeSpan, "m\\:ss");
				}

				return Format(interval, TimeFormat.Style2);
			case TimeFormat.Style4:
				// Below a minute only the seconds are shown, so 42 gives 42.
				if (timeSpan.TotalMinutes < 1.0)
				{
					return FormatInternal(timeSpan, "ss");
				}

				if (timeSpan.TotalHours < 1.0)
				{
					return FormatInternal(timeSpan, "m\\:ss");
				}

				return Format(interval, TimeFormat.Style2);
			case TimeFormat.Style5:
				return FormatInternal(timeSpan, "hh\\:mm\\:ss\\.f");
			case TimeFormat.Style6:
				return FormatInternal(timeSpan, "hh\\:mm");
			case TimeFormat.Style7:
				{
					string s2 = FormatInternal(timeSpan, "hh\\:mm");
					// Custom TimeSpan formats never print a sign, so the sign is added from
					// interval, and zero gets +.
					return ((!(interval < 0.0)) ? "+" : "-") + s2;
				}
			case TimeFormat.Style8:
				return $"{timeSpan.Hours} h {timeSpan.Minutes} m {timeSpan.Seconds} s";
			case TimeFormat.Style9:
				return $"{timeSpan.Hours}h {timeSpan.Minutes}m {timeSpan.Seconds}s";
			case TimeFormat.Style10:
				return $"{timeSpan.Hours} h {timeSpan.Minutes} m";
			case TimeFormat.Style11:
				return $"{timeSpan.Hours}h {timeSpan.Minutes}min";
			case TimeFormat.Style12:
				{
					// Hours, and then minutes, are left out when they are zero: -90 seconds uses
					// mm:ss to give 01:30, and then -01:30.
					string s = ((timeSpan.Hours == 0) ? FormatInternal(timeSpan, (timeSpan.Minutes != 0) ? "mm\\:ss" : "ss") : FormatInternal(timeSpan, "hh\\:mm\\:ss"));
					return ((!(interval < 0.0)) ? "+" : "-") + s;
				}
			case TimeFormat.Style13:
				if (timeSpan.Hours != 0)
				{
					return FormatInternal(timeSpan, "h\\:mm\\:ss\\.f");
				}

				if (timeSpan.Minutes != 0)
				{
					return FormatInternal(timeSpan, "m\\:ss\\.f");
				}

				return FormatInternal(timeSpan, "s\\.f");
			case TimeFormat.Style14:
				// Style14 is the only style that shows days, and it never shows seconds.
				if (timeSpan.Days != 0)
				{
					return $"{timeSpan.Days}d {timeSpan.Hours}h {timeSpan.Minutes}m";
				}

				if (timeSpan.Hours != 0)
				{
					return $"{timeSpan.Hours}h {timeSpan.Minutes}m";
				}

				return $"{timeSpan.Minutes}m";
			case TimeFormat.Style15:
				// Compares the raw seconds: 42 gives 42s, while 75 goes to Style3 and gives 1:15.
				if (interval >= 60.0)
				{
					return Format(interval, TimeFormat.Style3);
				}

				return $"{timeSpan.Seconds}s";
			case TimeFormat.Style16:
				if (timeSpan.TotalHours < 1.0)
				{
					return FormatInternal(timeSpan, "mm\\:ss");
				}
				return Format(interval, TimeFormat.Style2);
			default:
				return null;
			}
		}

		private static string FormatInternal(TimeSpan timeSpan, string format)
		{
			// The invariant culture keeps the output the same whatever the device's locale.
			return timeSpan.ToString(format, CultureInfo.InvariantCulture);
		}
	}
}
