using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// Specific trainer / stationary bike data page 0x19: byte 2 instantaneous cadence (rpm, 0xFF invalid),
    /// bytes 5-6 (12 bits) instantaneous power (W, 0xFFF invalid).
    /// </summary>
    public class BikeTrainerFePageValue : FePageValue
    {
        private const byte InvalidCadence = 0xFF;
        private const ushort InvalidPower = 0xFFF;

        public byte? Cadence { get; }
        public ushort? InstantPower { get; }

        public BikeTrainerFePageValue(byte[] data) : base(data)
        {
            CheckPage(FePage.SpecificTrainerDataPage0X19);

            var cadence = BitConvertHelper.ToUInt8(data, 2);
            if (cadence != InvalidCadence)
            {
                Cadence = cadence;
            }

            var power = BitConvertHelper.ToUInt12(data, 5);
            if (power != InvalidPower)
            {
                InstantPower = power;
            }
        }
    }
}
