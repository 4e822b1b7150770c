using System;

namespace Sydenor.Backend.Device.Ant.Common
{
    /// <summary>
    /// Computes cadence and power from consecutive <see cref="CrankTorqueFrequency"/> pages
    /// (ANT+ Bicycle Power profile, crank torque frequency sensors). Power needs the zero <see cref="Offset"/>.
    /// </summary>
    public class CrankTorqueFrequencyComputation
    {
        /// <summary>
        /// No crank event for ~3 s (at 4 Hz message rate) means stopped.
        /// </summary>
        private const int StoppedAfterRepeats = 12;

        private const double TimeStampResolution = 1 / 2000.0;

        private CrankTorqueFrequency last;
        private int repeats;

        /// <summary>
        /// Zero offset in Hz, given by the sensor's calibration messages.
        /// </summary>
        public uint? Offset { get; set; }

        /// <summary>
        /// Cadence in rpm.
        /// </summary>
        public double Cadence { get; private set; }

        /// <summary>
        /// Power in W, null while <see cref="Offset"/> is not known.
        /// </summary>
        public double? Power { get; private set; }

        /// <returns>true if <see cref="Cadence"/> and <see cref="Power"/> were computed again</returns>
        public bool Process(CrankTorqueFrequency value)
        {
            var previous = last;
            last = value;
            if (previous == null)
            {
                return false;
            }

            var events = (byte) (value.Sequence - previous.Sequence);
            if (events == 0)
            {
                repeats++;
                if (repeats != StoppedAfterRepeats)
                {
                    return false;
                }

                Cadence = 0;
                Power = Offset.HasValue ? 0 : (double?) null;
                return true;
            }

            repeats = 0;
            var elapsedTime = (ushort) (value.TimeStamp - previous.TimeStamp) * TimeStampResolution;
            if (elapsedTime <= 0 || value.Slope == 0)
            {
                return false;
            }

            var torqueTicks = (ushort) (value.TorqueTicksStamp - previous.TorqueTicksStamp);
            Cadence = 60 / (elapsedTime / events);

            if (!Offset.HasValue)
            {
                Power = null;
                return true;
            }

            var torqueFrequency = torqueTicks / elapsedTime - Offset.Value;
            var torque = torqueFrequency / (value.Slope / 10.0);
            Power = Math.Max(0, torque * Cadence * Math.PI / 30);
            return true;
        }
    }
}
