/*
 * Holds a target power clamped to 0..4000 and serialises it as a single 16-bit value; for example,
 * 5000 becomes 4000 and -20 becomes 0.
 */
#region

using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;

#endregion

namespace Sydenor.Backend.Device.Ble.Elite
{
    public class PowerParams : BaseParams
    {
        public ushort Power { get; }

        public const ushort MinPower = 0;
        public const ushort MaxPower = 4000;

        public PowerParams(int power)
        {
            Power = (ushort) VTMath.Clamp(power, MinPower, MaxPower);
        }

        /// <summary>
        /// The hash uses only the power, which is the sole field.
        /// </summary>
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
