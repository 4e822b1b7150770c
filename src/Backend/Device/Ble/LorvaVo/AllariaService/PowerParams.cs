/*
 * Holds a LorvaVo target power as a 16-bit value. It is built either from an int clamped to
 * 0..65535, so 300 stays 300 and -5 becomes 0, or from the first two bytes of received data.
 * GenerateBytes writes it back as one ushort.
 */
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.LorvaVo
{
    public class PowerParams : BaseParams
    {
        public ushort Power { get; }

        public PowerParams(int power)
        {
            Power = (ushort)VTMath.Clamp(power, ushort.MinValue, ushort.MaxValue);
        }

        public PowerParams(byte[] data) : base(data, 2)
        {
            Power = BitConvertHelper.ToUInt16(data, 0);
        }

        public override int GetHashCode()
        {
            return Power.GetHashCode();
        }

        protected override byte[] GenerateBytes()
        {
            var streamWriter = new MemoryStreamWriter();

            streamWriter.Write(Power);

            return streamWriter.GetBytes();
        }
    }
}
