/*
 * Bundles the LorvaVo simulation payload: slope and wind coefficient come from the command, while
 * weight, rolling resistance and wind speed come from the device environment. GenerateBytes scales
 * each value to the fixed-point ranges in the property comments and clamps it. GetHashCode
 * combines all five values.
 */
using PeldaRia.Maths;
using Sydenor.Backend.Utils.IO;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.LorvaVo
{
    public class SimModeParams : BaseParams
    {
        /// <summary>
        /// 0 - 25.5 (scale: /10)
        /// </summary>
        public double WindSpeed { get; }

        /// <summary>
        /// -32.768 - 32.767 (scale: /1000)
        /// </summary>
        public double Slope { get; }

        /// <summary>
        /// 0 - 0.255
        /// </summary>
        public double RollingResistanceCoefficient { get; }

        /// <summary>
        /// 1 - 6553.5 (scale: /10)
        /// </summary>
        public double SystemWeight { get; }

        /// <summary>
        /// 0 - 2.55 (scale: /100)
        /// </summary>
        public double WindResistanceCoefficient { get; }

        public SimModeParams(SimModeParameters parameters, IDeviceEnvironment environment) :
            this(parameters.Slope, environment.TotalWeight, environment.RollingResistanceCoefficient, parameters.WindResistanceCoefficient, environment.WindSpeed) { }

        public SimModeParams(double slope, double totalWeight, double rollingResistanceCoefficient, double windResistanceCoefficient, double windSpeed)
        {
            WindSpeed = windSpeed;
            Slope = slope;
            RollingResistanceCoefficient = rollingResistanceCoefficient;
            WindResistanceCoefficient = windResistanceCoefficient;
            SystemWeight = totalWeight;
        }

        protected override byte[] GenerateBytes()
        {
            // Slope is a signed 16-bit field in thousandths, so 0.05 gives 50 and -0.5 gives -500.
            // Values outside -32.768..32.767 saturate at the limits rather than wrapping.
            var slope = (short)VTMath.Clamp(Slope * 1000, short.MinValue, short.MaxValue);
            // Weight is stored in tenths as a ushort, so 80.5 gives 805.
            var systemWeight = (ushort)VTMath.Clamp(SystemWeight * 10, ushort.MinValue, ushort.MaxValue);
            // The three single-byte fields clamp between 0 and 255. Rolling resistance is in
            // thousandths (0.004 gives 4), wind coefficient in hundredths (0.5 gives 50) and wind
            // speed in tenths (3.5 gives 35).
            var rollingResistanceCoefficient = (byte)VTMath.Clamp(RollingResistanceCoefficient * 1000, ushort.MinValue, byte.MaxValue);
            var windResistanceCoefficient = (byte)VTMath.Clamp(WindResistanceCoefficient * 100, ushort.MinValue, byte.MaxValue);
            var windSpeed = (byte)VTMath.Clamp(WindSpeed * 10, ushort.MinValue, byte.MaxValue);
            var streamWriter = new MemoryStreamWriter();

            // Field order is slope, weight, rolling resistance, wind coefficient, wind speed,
            // making 2+2+1+1+1 bytes.
            streamWriter.Write(slope);
            streamWriter.Write(systemWeight);
            streamWriter.Write(rollingResistanceCoefficient);
            streamWriter.Write(windResistanceCoefficient);
            streamWriter.Write(windSpeed);

            return streamWriter.GetBytes();
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = WindSpeed.GetHashCode();
                hashCode = (hashCode * 397) ^ Slope.GetHashCode();
                hashCode = (hashCode * 397) ^ RollingResistanceCoefficient.GetHashCode();
                hashCode = (hashCode * 397) ^ WindResistanceCoefficient.GetHashCode();
                hashCode = (hashCode * 397) ^ SystemWeight.GetHashCode();
                return hashCode;
            }
        }
    }
}
