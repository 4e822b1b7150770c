/*
 * Tracks a due time in whole seconds and answers whether a given time has reached it.
 */
using System;

namespace Sydenor.Backend.Utils {
    public class SimpleExpirationChecker {
        private int expiresAt;
        private readonly int expirationInterval;

        /// <summary>
        /// The default lastAction puts the due time at Int32.MinValue plus the interval, so a new
        /// checker is already expired for ordinary clock values.
        /// </summary>
        public SimpleExpirationChecker(int expirationInterval, int lastAction = Int32.MinValue) {
            this.expirationInterval = expirationInterval;
            this.expiresAt = lastAction + expirationInterval;
        }

        public bool IsExpiredAt(int timeSeconds) {
            return timeSeconds >= expiresAt;
        }

        public void SetExpired() {
            this.expiresAt = Int32.MinValue;
        }

        /// <summary>
        /// With interval 30 at time 100, a negative custom interval gives 130, while a custom
        /// interval of 5 gives 105.
        /// </summary>
        public void SetTimestamp(int timeNowSeconds, int customInterval = ScheduledActionResult.InvalidCustomScheduleInterval) {
            expiresAt = customInterval < 0 ? timeNowSeconds + expirationInterval : timeNowSeconds + customInterval;
        }
    }
}
