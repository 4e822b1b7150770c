/*
 * Holds the total system weight sent to a Wattbike and serializes it as a single float.
 */
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ble.Wattbike {
	public class SystemWeightParams : BaseParams {
		private const float DefaultWattbikeBikeWeight = 7f;
		public double TotalWeight { get; }

		public SystemWeightParams(IDeviceEnvironment environment)
				: this(environment.UserWeight, environment.BikeWeight) {
		}

		public SystemWeightParams(double userWeight, double bikeWeight) {
			// The bike's built-in weight is subtracted, e.g. user 70 + bike 9 - 7 gives 72.
			TotalWeight = userWeight + bikeWeight - DefaultWattbikeBikeWeight;
		}

		public override int GetHashCode() {
			return TotalWeight.GetHashCode();
		}

		protected override byte[] GenerateBytes() {
			var stream = new MemoryStreamWriter();
			stream.Write((float)TotalWeight);
			return stream.GetBytes();
		}
	}
}
