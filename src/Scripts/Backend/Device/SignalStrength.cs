/*
 * Holds one RSSI reading with a percentage bucket and a timestamp from the shared clock, and
 * decides whether a reading is still recent enough to use.
 */
using PeldaRia.Utils.Clocks;
using System;

namespace Sydenor.Backend.Device
{
    public class SignalStrength
    {
       
        /// <summary>
        /// This static field is not readonly, so changing it affects every IsValid call that passes
        /// no span.
        /// </summary>
        public static TimeSpan DefaultValidTimeSpan = TimeSpan.FromSeconds(10);

        public int Value { get; }
        public int RawValue { get; }
        public TimeSpan Timestamp { get; }

        public SignalStrength(int value, TimeSpan? timestamp = null)
        {
            RawValue = value;
            Value = ConvertSignalStrengthToPercent(value);
            Timestamp = timestamp ?? Clock.Now;
        }

        public static bool IsValid(SignalStrength value, TimeSpan? currentTime = null, TimeSpan? validTimeSpan = null)
        {
            // The age must be strictly less than the span. Example: a reading stamped at 5 s
            // checked at 15 s with the 10 s default is invalid.
            return value != null && (currentTime ?? Clock.Now) - value.Timestamp < (validTimeSpan ?? DefaultValidTimeSpan);
        }

        /// <summary>
        /// Thresholds are checked from strongest to weakest, so the first bound met wins. Example:
        /// -60 fails -57 but meets -64, giving 60. No bucket returns 30, and anything below -89
        /// gives 0.
        /// </summary>
        public static int ConvertSignalStrengthToPercent(int rssi)
        {
            if (rssi >= -20)
                return 100;
            if (rssi >= -40)
                return 90;
            if (rssi >= -51)
                return 80;
            if (rssi >= -57)
                return 70;
            if (rssi >= -64)
                return 60;
            if (rssi >= -70)
                return 50;
            if (rssi >= -75)
                return 40;
            if (rssi >= -85)
                return 20;
            if (rssi >= -89)
                return 10;
            return 0;
        }
    }
}
