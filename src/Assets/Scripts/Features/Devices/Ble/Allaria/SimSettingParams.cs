/*
 * Carries the simulation settings payload: total weight and rolling resistance come from the
 * device environment, and the wind coefficient from the command.
 */
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;

namespace Sydenor.Backend.Device.Ble.Allaria {
    public class SimSettingParams : BaseParams {
        public double TotalWeight { get; }

        public double Crr { get; }

        public double Cw { get; }

        public SimSettingParams(SimModeParameters parameters, IDeviceEnvironment environment) :
            this(environment.TotalWeight, environment.RollingResistanceCoefficient, parameters.WindResistanceCoefficient) { }

        public SimSettingParams(double totalWeight, double crr, double cw) {
            TotalWeight = totalWeight;
            Crr = crr;
            Cw = cw;
        }

        public override int GetHashCode() {
            unchecked {
                var hashCode = TotalWeight.GetHashCode();
                hashCode = (hashCode * 397) ^ Crr.GetHashCode();
                hashCode = (hashCode * 397) ^ Cw.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Each value is scaled to a truncated 16-bit field, written in the order weight, Crr, Cw.
        /// A weight of 80 gives 8000, Cw 0.5 gives 500, and Crr is multiplied by 10000, so 0.004
        /// gives roughly 40.
        /// </summary>
        protected override byte[] GenerateBytes() {
            var streamWriter = new MemoryStreamWriter();

            streamWriter.Write((ushort)(TotalWeight * 100d));
            streamWriter.Write((ushort)(Crr * 10000d));
            streamWriter.Write((ushort)(Cw * 1000d));

            return streamWriter.GetBytes();
        }
    }
}
