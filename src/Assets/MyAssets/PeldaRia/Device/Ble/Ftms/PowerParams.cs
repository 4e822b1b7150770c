/*
 * Holds a target power and converts it to and from its two-byte signed payload. The int
 * constructor clamps to the short range, so 40000 becomes 32767. The byte constructor reads the
 * first two bytes after passing length 2 to the base.
 */
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    /// <summary>
    /// Parameter of the Set Target Power op code: power in watts (sint16).
    /// </summary>
    public class PowerParams : BaseParams
    {
        public short Power { get; }

        public PowerParams(int power)
        {
            Power = (short)VTMath.Clamp(power, short.MinValue, short.MaxValue);
        }

        public PowerParams(byte[] data)
            : base(data, 2)
        {
            Power = BitConvertHelper.ToInt16(data, 0);
        }

        public override int GetHashCode()
        {
            return Power.GetHashCode();
        }

        protected override byte[] GenerateBytes()
        {
            var writer = new MemoryStreamWriter();
            writer.Write(Power);
            return writer.GetBytes();
        }
    }
}
