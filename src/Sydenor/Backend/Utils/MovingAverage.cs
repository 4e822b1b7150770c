/*
 * Keeps an average over a window bounded by entry count, by age, or both, depending on the
 * constructor. Add only appends entries. Pruning and recalculation wait until Value is read, and
 * the mean is recomputed only when the changed flag shows that entries were added or removed since
 * the last read. Age is measured against the given clock, and time-based instances fall back to
 * the shared clock when none is passed.
 */
using PeldaRia.Utils.Clocks;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Utils {
    public class MovingAverage {
        private readonly IClock clock;
        /// <summary>
        /// Kept in insertion order, so count trimming removes the earliest added entries, not the
        /// earliest timestamped ones.
        /// </summary>
        private readonly List<Entry> entries = new List<Entry>();
        private double avg = 0;
        private bool changed = false;
        /// <summary>
        /// Holds the smallest timestamp, which lets RemoveOld skip the full scan while nothing has
        /// aged out.
        /// </summary>
        private TimeSpan? oldestEntry = null;

        public TimeSpan? ValidTime { get; }

        public int? ValidCount { get; }

        public double Value {
            get {
                RemoveOld();
                if (changed) {
                    // An emptied window reads 0.
                    avg = entries.Count == 0 ? 0 : entries.Average(entry => entry.Value);
                }

                changed = false;
                return avg;
            }
        }

        public MovingAverage(int validCount) {
            if (validCount <= 1) {
                throw new ArgumentException("Count must be greater then one");
            }

            ValidCount = validCount;
        }

        public MovingAverage(TimeSpan validTime, IClock clock = null) {
            if (validTime <= TimeSpan.Zero) {
                throw new ArgumentException("Time must be greater then zero");
            }

            this.clock = clock ?? Clock.ClockInstance;
            ValidTime = validTime;
        }

        public MovingAverage(int validCount, TimeSpan validTime, IClock clock = null) {
            if (validCount <= 1) {
                throw new ArgumentException("Count must be greater then one");
            }

            if (validTime <= TimeSpan.Zero) {
                throw new ArgumentException("Time must be greater then zero");
            }

            this.clock = clock ?? Clock.ClockInstance;
            ValidTime = validTime;
            ValidCount = validCount;
        }

        /// <summary>
        /// Untimestamped entries are accepted only when there is no time window.
        /// </summary>
        public void Add(double value) {
            if (ValidTime != null) {
                throw new ArgumentException("Cannot add value without timestamp");
            }

            entries.Add(new Entry(value));
            changed = true;
        }

        /// <summary>
        /// Without a time window, the stamp is stored but not checked.
        /// </summary>
        public void Add(double value, TimeSpan timeStamp) {
            if (ValidTime != null) {
                // With a 10 s window and the clock at 100 s, stamp 85 is dropped as too old, stamp
                // 105 is dropped as being in the future, and stamp 95 is kept.
                var age = clock.Now - timeStamp;
                if (age > ValidTime || clock.Now < timeStamp) {
                    return;
                }
            }

            entries.Add(new Entry(value, timeStamp));
            if (!oldestEntry.HasValue || oldestEntry > timeStamp) {
                oldestEntry = timeStamp;
            }
            changed = true;
        }

        private class Entry {
            public Entry(double value) {
                Value = value;
            }

            public Entry(double value, TimeSpan timeStamp) {
                Value = value;
                TimeStamp = timeStamp;
            }

            public double Value { get; }

            public TimeSpan? TimeStamp { get; }

            public override string ToString() {
                return $"Entry[{Value}, {TimeStamp}]";
            }
        }

        private void RemoveOld() {
            if (changed) {
                // This runs only after a change: with count 3 and the values 1, 2, 3 and 4 added,
                // the next read drops 1 and averages to 3.
                while (ValidCount != null && entries.Count > ValidCount) {
                    entries.RemoveAt(0);
                }
            }

            if (ValidTime != null) {
                var now = clock.Now;
                if (oldestEntry != null && oldestEntry < now - ValidTime) {
                    // Entries without a timestamp are removed here along with the stale ones.
                    entries.RemoveAll(entry => entry.TimeStamp == null || entry.TimeStamp < now - ValidTime);
                    // Becomes null once nothing is left, so later checks skip the scan until a
                    // timestamped entry arrives.
                    oldestEntry = entries.Min(entry => entry.TimeStamp);
                    changed = true;
                }
            }
        }
    }
}
