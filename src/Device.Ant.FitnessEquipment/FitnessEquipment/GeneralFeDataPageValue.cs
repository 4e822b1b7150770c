using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// General FE data page 0x10: bytes 4-5 instantaneous speed (0.001 m/s, 0xFFFF invalid), byte 6 heart rate (bpm, 0xFF invalid).
    /// </summary>
    public class GeneralFeDataPageValue : FePageValue
    {
        private const ushort InvalidSpeed = 0xFFFF;
        private const byte InvalidHeartRate = 0xFF;
        private const double SpeedResolution = 0.001;

        /// <summary>
        /// Speed in m/s.
        /// </summary>
        public double? Speed { get; }

        /// <summary>
        /// Heart rate in bpm.
        /// </summary>
        public byte? HeartRate { get; }

        public GeneralFeDataPageValue(byte[] data) : base(data)
        {
            CheckPage(FePage.GeneralFeDataPage0X10);

            var speed = BitConvertHelper.ToUInt16(data, 4);
            if (speed != InvalidSpeed)
            {
                Speed = speed * SpeedResolution;
            }

            var heartRate = BitConvertHelper.ToUInt8(data, 6);
            if (heartRate != InvalidHeartRate)
            {
                HeartRate = heartRate;
            }
        }
    }
}
