/*
 * Holds a power target as a signed 16-bit value, built from an int or parsed from a byte payload
 * whose expected length of 4 is passed to the base. The power is encoded followed by two zero
 * bytes.
 */
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;
using PeldaRia.Utils;

#region Usings

#endregion

namespace Sydenor.Backend.Device.Ble.CycleOps
{
    public class PowerParams : BaseParams
    {
        public short Power { get; }

        public PowerParams(int power)
        {
            // Out-of-range input saturates, so 40000 becomes 32767.
            Power = (short) VTMath.Clamp(power, short.MinValue, short.MaxValue);
        }

        public PowerParams(byte[] data) : base(data, 4)
        {
            Power = BitConvertHelper.ToInt16(data, 0);
        }

        public override int GetHashCode()
        {
            return Power.GetHashCode();
        }

        protected override byte[] GenerateBytes()
        {
            var stream = new MemoryStreamWriter();
            stream.Write(Power);
            stream.Write((byte) 0);
            stream.Write((byte) 0);

            return stream.GetBytes();
        }
    }
}
