/*
 * Tracks a workout on two clocks. Total time is the seconds of Clock.Now since Start, pauses
 * included; time is the running time with pauses left out. Pause and Resume append the total and
 * running time of each switch to lists. The queries binary-search those lists through IndexOf to
 * tell whether a moment was paused and to convert between the clocks. PauseTimes and RunningTimes
 * walk the same lists to build intervals, and Start clears all history.
 */
using PeldaRia.Utils.Clocks;
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Training.Timer
{
    public class TrainingTimer
    {
        /// <summary>
        /// Marks an unset clock time, and is what the Last properties return when nothing is
        /// recorded.
        /// </summary>
        public const double InvalidTime = -1;
        private double startClockTime, lastResumeClockTime;
        /// <summary>
        /// Entries are appended in time order, so each list stays ascending, as IndexOf's binary
        /// search needs. pauseTimes holds running time at each pause; the other two hold total
        /// time.
        /// </summary>
        private List<double> pauseTotalTimes, resumeTotalTimes, pauseTimes;
        private double time;
        #region Calculated properties
        public double Time
        {
            get
            {
                // While running, adds the seconds since the last resume to the stored time.
                if (Paused)
                    return time;
                else
                    return GetClockTime() - lastResumeClockTime + time;
            }
        }
        public double TotalTime
        {
            get
            {
                if (!Started)
                    return 0;
                else
                    return GetClockTime() - startClockTime;
            }
        }
        public double LastPauseTime
        {
            get
            {
                if (pauseTimes.Count > 0)
                    return pauseTimes[pauseTimes.Count - 1];
                return InvalidTime;
            }
        }
        public double LastPauseTotalTime
        {
            get
            {
                if (pauseTotalTimes.Count > 0)
                    return pauseTotalTimes[pauseTotalTimes.Count - 1];
                return InvalidTime;
            }
        }
        #endregion

        public bool Paused { get; private set; }
        public bool Started => startClockTime != InvalidTime;

        public TrainingTimer()
        {
            startClockTime = InvalidTime;
            lastResumeClockTime = InvalidTime;

            pauseTotalTimes = new List<double>();
            resumeTotalTimes = new List<double>();
            pauseTimes = new List<double>();

            time = 0;

            // A new timer counts as paused, so Time stays 0 until Start.
            Paused = true;
        }

        public void Start()
        {
            time = 0;

            pauseTotalTimes.Clear();
            resumeTotalTimes.Clear();
            pauseTimes.Clear();

            startClockTime = GetClockTime();
            lastResumeClockTime = startClockTime;

            Paused = false;
        }

        public void Pause()
        {
            if (Paused)
                return;

            // Freezes running time before setting Paused, because Time reads the clock only while
            // not paused.
            time = Time;
            pauseTotalTimes.Add(TotalTime);
            pauseTimes.Add(time);

            Paused = true;
        }

        public void Resume()
        {
            if (Started && !Paused)
                return;

            time = Time;
            resumeTotalTimes.Add(TotalTime);
            lastResumeClockTime = GetClockTime();

            Paused = false;
        }

        private double GetClockTime()
        {
            TimeSpan clockTime = Clock.Now;
            return clockTime.TotalSeconds;
        }

        /// <summary>
        /// Compares how many pauses and resumes came before totalTime. With pauses at 10 and 30 and
        /// a resume at 20: 15 gives 1 and 0, so paused; 25 gives 1 and 1, so running; 35 gives 2
        /// and 1, so paused.
        /// </summary>
        public bool PausedAt(double totalTime)
        {
            if (!Started || totalTime < 0 || totalTime > TotalTime)
                return false;

            if (pauseTotalTimes.Count == 0)
                return false;

            int index1 = IndexOf(totalTime, pauseTotalTimes);
            int index2 = IndexOf(totalTime, resumeTotalTimes);

            return index1 != index2;
        }

        public bool RunAt(double totalTime)
        {
            if (!Started || totalTime < 0 || totalTime > TotalTime)
                return false;

            if (pauseTotalTimes.Count == 0)
                return true;

            int index1 = IndexOf(totalTime, pauseTotalTimes);
            int index2 = IndexOf(totalTime, resumeTotalTimes);

            return index1 == index2;
        }

        public double TotalTimeAtTimestamp(TimeSpan timestamp)
        {
            if (!Started)
                return 0;

            return timestamp.TotalSeconds - startClockTime;
        }

        /// <summary>
        /// Maps running time to total time. With a pause at total 10 (running 10) and a resume at
        /// total 20, running time 15 finds index 1 and returns 20 + (15 − 10) = 25.
        /// </summary>
        public double TotalTimeAt(double time)
        {
            if (time < 0)
                return 0;

            double thisTime = Time;
            double thisTotalTime = TotalTime;

            if (time >= thisTime)
                return double.PositiveInfinity;

            if (pauseTimes.Count == 0)
                return time;

            int index = IndexOf(time, pauseTimes);
            if (index == 0)
                return time;

            int pauseTimesCount = pauseTimes.Count;
            int resumeTimesCount = resumeTotalTimes.Count;

            if (index == pauseTimesCount && pauseTimesCount != resumeTimesCount)
                return thisTotalTime;

            double total = resumeTotalTimes[index - 1];
            double delta = time - pauseTimes[index - 1];

            return total + delta;
        }

        /// <summary>
        /// Inverse mapping. With the same history, total 25 gives 10 + (25 − 20) = 15. Total 15
        /// lies inside the pause, so the delta clamps to 0 and the result is 10.
        /// </summary>
        public double TimeAt(double totalTime)
        {
            if (totalTime < 0)
                return 0;

            double thisTotalTime = TotalTime;
            double thisTime = Time;

            if (totalTime >= thisTotalTime)
                return double.PositiveInfinity;

            if (pauseTotalTimes.Count == 0)
                return totalTime;

            int index = IndexOf(totalTime, pauseTotalTimes);
            if (index == 0)
                return totalTime;

            int pauseTimesCount = pauseTotalTimes.Count;
            int resumeTimesCount = resumeTotalTimes.Count;

            if (index == pauseTimesCount && pauseTimesCount != resumeTimesCount)
                return thisTime;

            double time = pauseTimes[index - 1];
            double delta = Math.Max(0, totalTime - resumeTotalTimes[index - 1]);

            return time + delta;
        }

        /// <summary>
        /// Returns pause intervals as flat start/end pairs, cut off at totalTime2. With pauses at
        /// 10 and 30, a resume at 20 and a range of 0 to 40, the result is 10, 20, 30, 40; the last
        /// pause has no resume, so it ends at 40.
        /// </summary>
        public List<double> PauseTimes(double totalTime1, double totalTime2)
        {
            List<double> output = new List<double>();

            if (!Started)
                return output;

            totalTime1 = Math.Max(0, totalTime1);
            totalTime2 = Math.Max(0, totalTime2);
            if (totalTime1 >= totalTime2)
                return output;

            double pauseTime;
            // A range that starts inside a pause opens with that partial interval.
            if (PausedAt(totalTime1))
            {
                // Current time inside a pause
                output.Add(totalTime1);
                pauseTime = NextResumeAfter(totalTime1);
                output.Add(Math.Min(pauseTime, totalTime2));
            }

            pauseTime = NextPauseAfter(totalTime1);
            while (pauseTime < totalTime2)
            {
                output.Add(pauseTime);
                pauseTime = NextResumeAfter(pauseTime);

                output.Add(Math.Min(pauseTime, totalTime2));
                pauseTime = NextPauseAfter(pauseTime);
            }

            return output;
        }

        /// <summary>
        /// The same walk for running intervals; the example above gives 0, 10, 20, 30.
        /// </summary>
        public List<double> RunningTimes(double totalTime1, double totalTime2)
        {
            List<double> output = new List<double>();

            if (!Started)
                return output;

            totalTime1 = Math.Max(0, totalTime1);
            totalTime2 = Math.Max(0, totalTime2);
            if (totalTime1 >= totalTime2)
                return output;

            double resumeTime;
            if (RunAt(totalTime1))
            {
                // Current time no inside a pause
                output.Add(totalTime1);
                resumeTime = NextPauseAfter(totalTime1);
                output.Add(Math.Min(resumeTime, totalTime2));
            }

            resumeTime = NextResumeAfter(totalTime1);
            while (resumeTime < totalTime2)
            {
                output.Add(resumeTime);
                resumeTime = NextPauseAfter(resumeTime);

                output.Add(Math.Min(resumeTime, totalTime2));
                resumeTime = NextResumeAfter(resumeTime);
            }

            return output;
        }

        #region Next pausing and resuming
        /// <summary>
        /// Returns the first pause at or after totalTime, or infinity when there is none, which
        /// ends the interval loops.
        /// </summary>
        public double NextPauseAfter(double totalTime)
        {
            int index = IndexOf(totalTime, pauseTotalTimes);
            if (index == pauseTotalTimes.Count)
                return double.PositiveInfinity;

            return pauseTotalTimes[index];
        }

        public double NextResumeAfter(double totalTime)
        {
            int index = IndexOf(totalTime, resumeTotalTimes);
            if (index == resumeTotalTimes.Count)
                return double.PositiveInfinity;

            return resumeTotalTimes[index];
        }
        #endregion

        /// <summary>
        /// BinarySearch gives a match's index or the complement of the insertion point. The result
        /// is therefore the first position not below value, so 25 in [10, 30] gives 1.
        /// </summary>
        private static int IndexOf(double value, List<double> values)
        {
            int index = values.BinarySearch(value);

            if (index < 0)
            {
                return ~index;
            }
            return index;
        }
    }
}
