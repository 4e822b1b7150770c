using System;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;

namespace Sydenor.Backend.Device.Tacx
{
	/// <summary>
	/// FE-C data page 55 (0x37): user weight (0.01 kg), bicycle weight (0.05 kg, 12 bits), wheel diameter (0.01 m).
	/// </summary>
	public class UserConfigurationParams : BaseParams
	{
		public const byte PageNumber = 0x37;
		public const double UserWeightResolution = 0.01;
		public const double BikeWeightResolution = 0.05;
		public const double WheelDiameterResolution = 0.01;

		public double UserWeight { get; }
		public double BikeWeight { get; }

		/// <summary>
		/// Wheel diameter in meters.
		/// </summary>
		public double WheelDiameter { get; }

		public UserConfigurationParams(IDeviceEnvironment environment)
		{
			UserWeight = environment.UserWeight;
			BikeWeight = environment.BikeWeight;
			WheelDiameter = environment.WheelCircumference / Math.PI;
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = UserWeight.GetHashCode();
				hashCode = (hashCode * 397) ^ BikeWeight.GetHashCode();
				hashCode = (hashCode * 397) ^ WheelDiameter.GetHashCode();
				return hashCode;
			}
		}

		protected override byte[] GenerateBytes()
		{
			var rawUserWeight = (ushort)VTMath.Clamp(UserWeight / UserWeightResolution, 0, 65534);
			var rawBikeWeight = (int)VTMath.Clamp(BikeWeight / BikeWeightResolution, 0, 1000);
			var rawDiameter = (byte)VTMath.Clamp(WheelDiameter / WheelDiameterResolution, 0, 254);

			var writer = new MemoryStreamWriter();
			writer.Write(PageNumber);
			writer.Write(rawUserWeight);
			writer.Write((byte)0xFF);
			// Wheel diameter offset (low nibble) not used, bike weight LSN in high nibble
			writer.Write((byte)(0x0F | ((rawBikeWeight & 0x0F) << 4)));
			writer.Write((byte)(rawBikeWeight >> 4));
			writer.Write(rawDiameter);
			// Gear ratio: 0x00 = invalid
			writer.Write((byte)0x00);
			return writer.GetBytes();
		}
	}
}
