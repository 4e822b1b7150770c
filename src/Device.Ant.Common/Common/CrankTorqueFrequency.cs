namespace Sydenor.Backend.Device.Ant.Common
{
    /// <summary>
    /// Content of the bicycle power Crank Torque Frequency main data page 0x20 (all values big endian on air):
    /// byte 1 update event count, bytes 2-3 slope (1/10 Nm/Hz), bytes 4-5 time stamp (1/2000 s), bytes 6-7 torque ticks stamp.
    /// </summary>
    public class CrankTorqueFrequency
    {
        /// <summary>
        /// Update event count, incremented with every crank revolution.
        /// </summary>
        public byte Sequence { get; }

        /// <summary>
        /// Slope in 1/10 Nm/Hz.
        /// </summary>
        public ushort Slope { get; }

        /// <summary>
        /// Time of the last crank event in 1/2000 s.
        /// </summary>
        public ushort TimeStamp { get; }

        /// <summary>
        /// Torque ticks count at the last crank event.
        /// </summary>
        public ushort TorqueTicksStamp { get; }

        public CrankTorqueFrequency(byte sequence, ushort slope, ushort timeStamp, ushort torqueTicksStamp)
        {
            Sequence = sequence;
            Slope = slope;
            TimeStamp = timeStamp;
            TorqueTicksStamp = torqueTicksStamp;
        }
    }
}
