using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.BikePower
{
    /// <summary>
    /// Standard power-only page 0x10: byte 1 event count, byte 3 instantaneous cadence (0xFF invalid),
    /// bytes 4-5 accumulated power, bytes 6-7 instantaneous power (W).
    /// </summary>
    public class PowerOnlyMainDataPageValue : BaseBikePowerPageValue
    {
        private const byte InvalidCadence = 0xFF;

        public byte? Cadence { get; }
        public ushort InstantaneousPower { get; }

        public PowerOnlyMainDataPageValue(byte[] data) : base(data)
        {
            CheckPage(BikePowerPage.PowerOnly0x10);
            var cadence = BitConvertHelper.ToUInt8(data, 3);
            if (cadence != InvalidCadence)
            {
                Cadence = cadence;
            }

            InstantaneousPower = BitConvertHelper.ToUInt16(data, 6);
        }
    }
}
