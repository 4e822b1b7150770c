using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;

namespace Sydenor.Backend.Device.Tacx
{
	/// <summary>
	/// FE-C data page 51 (0x33): track resistance, grade (0.01 %, offset -200 %) and rolling resistance coefficient (5x10^-5).
	/// </summary>
	public class TrackParams : BaseParams
	{
		public const byte PageNumber = 0x33;
		public const double SlopeResolutionPercent = 0.01;
		public const double CrrResolution = 0.00005;

		/// <summary>
		/// Grade as a ratio (0.05 = 5 %), as in <see cref="SimModeParameters"/>.
		/// </summary>
		public double Slope { get; }

		public double RollingResistanceCoefficient { get; }

		/// <summary>
		/// Track resistance read back from the trainer, <paramref name="pageData"/> is a track resistance page 0x33.
		/// </summary>
		public TrackParams(byte[] pageData) : base(pageData, 8)
		{
			Slope = (System.BitConverter.ToUInt16(pageData, 5) * SlopeResolutionPercent - 200) / 100;
			RollingResistanceCoefficient = pageData[7] * CrrResolution;
		}

		public TrackParams(SimModeParameters parameters, IDeviceEnvironment environment)
		{
			Slope = parameters.Slope;
			RollingResistanceCoefficient = environment.RollingResistanceCoefficient;
		}

		public override int GetHashCode()
		{
			unchecked
			{
				return (Slope.GetHashCode() * 397) ^ RollingResistanceCoefficient.GetHashCode();
			}
		}

		protected override byte[] GenerateBytes()
		{
			var rawSlope = (ushort)VTMath.Clamp((Slope * 100 + 200) / SlopeResolutionPercent, 0, 40000);
			var rawCrr = (byte)VTMath.Clamp(RollingResistanceCoefficient / CrrResolution, 0, 254);

			var writer = new MemoryStreamWriter();
			writer.Write(PageNumber);
			writer.Write(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF });
			writer.Write(rawSlope);
			writer.Write(rawCrr);
			return writer.GetBytes();
		}
	}
}
