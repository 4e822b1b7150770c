namespace Sydenor.Backend.Device.Ant.Common
{
    /// <summary>
    /// Cumulative revolution count with the event time of the last revolution (in 1/1024 s), as sent by ANT+ speed and cadence sensors.
    /// </summary>
    public struct Revolution
    {
        public ushort RawTime;
        public ushort Count;

        public override string ToString()
        {
            return $"Time: {RawTime}, Count: {Count}";
        }
    }
}
