using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.BikePower
{
    /// <summary>
    /// Common layout of the torque pages 0x11 (wheel) and 0x12 (crank): byte 1 event count, byte 2 ticks,
    /// byte 3 instantaneous cadence (0xFF invalid), bytes 4-5 accumulated period (1/2048 s), bytes 6-7 accumulated torque (1/32 Nm).
    /// </summary>
    public abstract class BaseTorqueMainDataPageValue : BaseBikePowerPageValue
    {
        private const byte InvalidCadence = 0xFF;

        public byte EventCount { get; }
        public byte? Cadence { get; }
        public ushort AccumulatedPeriod { get; }
        public ushort AccumulatedTorque { get; }

        protected BaseTorqueMainDataPageValue(byte[] data) : base(data)
        {
            EventCount = BitConvertHelper.ToUInt8(data, 1);
            var cadence = BitConvertHelper.ToUInt8(data, 3);
            if (cadence != InvalidCadence)
            {
                Cadence = cadence;
            }

            AccumulatedPeriod = BitConvertHelper.ToUInt16(data, 4);
            AccumulatedTorque = BitConvertHelper.ToUInt16(data, 6);
        }
    }
}
