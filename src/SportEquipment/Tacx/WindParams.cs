using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.Device.Tacx
{
	/// <summary>
	/// FE-C data page 50 (0x32): wind resistance coefficient (0.01 kg/m), wind speed (km/h, offset 127) and drafting factor (0.01).
	/// </summary>
	public class WindParams : BaseParams
	{
		public const byte PageNumber = 0x32;
		public const double CwResolution = 0.01;
		public const double DfResolution = 0.01;
		public const double NoDrafting = 1.0;

		/// <summary>
		/// Wind resistance coefficient in kg/m.
		/// </summary>
		public double Cw { get; }

		/// <summary>
		/// Wind speed in km/h.
		/// </summary>
		public double WindSpeed { get; }

		public double DraftingFactor { get; }

		/// <summary>
		/// Wind resistance read back from the trainer, <paramref name="pageData"/> is a wind resistance page 0x32.
		/// </summary>
		public WindParams(byte[] pageData) : base(pageData, 8)
		{
			Cw = pageData[5] * CwResolution;
			WindSpeed = pageData[6] - 127;
			DraftingFactor = pageData[7] * DfResolution;
		}

		public WindParams(SimModeParameters parameters, IDeviceEnvironment environment)
		{
			Cw = parameters.WindResistanceCoefficient;
			WindSpeed = UnitConverter.ConvertSpeed(environment.WindSpeed, Unit.MetersPerSecond, Unit.KilometersPerHour);
			DraftingFactor = NoDrafting;
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = Cw.GetHashCode();
				hashCode = (hashCode * 397) ^ WindSpeed.GetHashCode();
				hashCode = (hashCode * 397) ^ DraftingFactor.GetHashCode();
				return hashCode;
			}
		}

		protected override byte[] GenerateBytes()
		{
			var writer = new MemoryStreamWriter();
			writer.Write(PageNumber);
			writer.Write(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF });
			writer.Write((byte)VTMath.Clamp(Cw / CwResolution, 0, 186));
			writer.Write((byte)VTMath.Clamp(WindSpeed + 127, 0, 254));
			writer.Write((byte)VTMath.Clamp(DraftingFactor / DfResolution, 0, 100));
			return writer.GetBytes();
		}
	}
}
