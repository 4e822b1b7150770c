/*
 * Immutable record of one measured value, the attribute it belongs to and its timestamp, all set
 * at construction.
 */
using System;

namespace Sydenor.Backend.Training.Sample
{
    public class TrainingSample
    {
        public SydenorAttribute Type { get; }
        public double Value { get; }
        public TimeSpan Timestamp { get; }

        public TrainingSample(SydenorAttribute type, double value, TimeSpan timestamp)
        {
            Type = type;
            Value = value;
            Timestamp = timestamp;
        }
    }
}
