/*
 * Gates retries with exponential backoff: the first check passes at once. Each later check passes
 * only after more than 2^n seconds since the last run, where n starts at start, grows by one per
 * passed retry and is capped at max. A try count of -1 marks the idle state that Reset restores.
 */
using System;

namespace Sydenor.Backend.Utils {
    public class ExpRetryCheck {
        private int start;
        private int max;

        private int numTries;
        private DateTime lastRun;

        public ExpRetryCheck(int start, int max, bool failed = false) {
            if (start < 0) {
                throw new ArgumentException(nameof(start));
            }

            if (start >= max) {
                throw new ArgumentException("start must be less than max");
            }

            this.start = start;
            this.max = max;
            Reset();

            // A failed start records a run now, so even the first CheckRetry waits 2^start
            // seconds.
            if (failed) {
                SetJustRan();
            }
        }

        public int NumTries => numTries;

        /// <summary>
        /// With start 2 and max 5, the first call passes and sets n to 2. The next call needs over
        /// 4 s and raises n to 3, then 8 s, then 16 s, and 32 s from then on.
        /// </summary>
        public bool CheckRetry() {
            if (numTries >= 0) {
                var delay = TimeSpan.FromSeconds(1 << numTries);
                if (!CheckLastRun(delay)) {
                    return false;
                }

                numTries = Math.Min(numTries + 1, max);
            }

            SetJustRan();
            return true;
        }

        public void Reset() {
            numTries = -1;
            lastRun = DateTime.MinValue;
        }

        public void SetJustRan() {
            lastRun = DateTimeUtils.Now;
            if (numTries < 0) {
                numTries = start;
            }
        }

        private bool CheckLastRun(TimeSpan delay) {
            return lastRun + delay < DateTimeUtils.Now;
        }
    }
}
