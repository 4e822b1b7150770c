/*
 * Holds a clamped target power and writes the page byte, five 0xFF bytes and a 16-bit raw power.
 */
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;

namespace Sydenor.Backend.Device.Tacx
{
	/// <summary>
	/// FE-C data page 49 (0x31): target power, resolution 0.25 W.
	/// </summary>
	public class PowerParams : BaseParams
	{
		public const byte PageNumber = 0x31;
		public const double PowerResolution = 0.25;

		public double Power { get; }

		public PowerParams(int power)
		{
			Power = VTMath.Clamp(power, 0, 4000);
		}

		public override int GetHashCode()
		{
			return Power.GetHashCode();
		}

		protected override byte[] GenerateBytes()
		{
			var writer = new MemoryStreamWriter();
			writer.Write(PageNumber);
			writer.Write(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF });
			// Power is sent in quarter watts, so 250 W becomes 1000. The 4000 W clamp keeps the
			// value at most 16000, within a ushort.
			writer.Write((ushort)(Power / PowerResolution));
			return writer.GetBytes();
		}
	}
}
