/*
 * Gathers the UTC clock, Unix-time conversions and fixed-format date parsing and formatting. Every
 * format uses the invariant culture, so the text does not vary with the machine's locale.
 */
using System;
using System.Globalization;

namespace Sydenor.Backend.Utils {
    internal static class DateTimeUtils {
        private const string DateFormat = "yyyy-MM-dd";
        private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        private const string ActivityRecordDateTimeFormat = "yyyy-MM-ddTHH:mm:ss";

        public static DateTime Now => DateTime.UtcNow;

        public static long UnixTimestamp => ToUnixTimestamp(Now);

        public static double UnixTime => ToUnixTime(Now);

        /// <summary>
        /// Convert.ToInt64 rounds to the nearest whole second, with ties going to the even number
        /// rather than being truncated: 1.5 s gives 2 and 2.5 s also gives 2.
        /// </summary>
        public static long ToUnixTimestamp(DateTime target) => Convert.ToInt64(ToUnixTime(target));

        /// <summary>
        /// ToUniversalTime treats a DateTime of Unspecified kind as local time before the epoch is
        /// subtracted.
        /// </summary>
        public static double ToUnixTime(DateTime target) {
            var date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (target.ToUniversalTime() - date).TotalSeconds;
        }

        /// <summary>
        /// Throws FormatException unless the text matches the date-time format exactly; the parsed
        /// clock time is labelled UTC without being shifted.
        /// </summary>
        public static DateTime ParseDateTimeUtc(object value) {
            return DateTime.SpecifyKind(DateTime.ParseExact(value.ToString(), DateTimeFormat, CultureInfo.InvariantCulture), DateTimeKind.Utc);
        }

        /// <summary>
        /// A null input returns null instead of throwing.
        /// </summary>
        public static string FormatDateTimeUtc(DateTime? value) {
            return value?.ToUniversalTime().ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        }

        public static string FormatDateUtc(DateTime value) {
            return value.ToUniversalTime().ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The T in the format is not a format specifier, so it is written literally between the
        /// date and the time.
        /// </summary>
        public static string FormatActivityRecordDateTimeUtc(DateTime? value) {
            return value?.ToUniversalTime().ToString(ActivityRecordDateTimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Unlike ParseDateTimeUtc, the result is marked Local rather than UTC.
        /// </summary>
        public static DateTime ParseDate(object value) {
            return DateTime.SpecifyKind(DateTime.ParseExact(value.ToString(), DateFormat, CultureInfo.InvariantCulture), DateTimeKind.Local);
        }
    }
}
