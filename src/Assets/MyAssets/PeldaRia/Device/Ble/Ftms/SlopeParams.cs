/*
 * Holds the trainer simulation parameters and converts them between doubles and their six-byte
 * payload. One constructor takes wind speed and rolling resistance from the device environment,
 * and grade and wind resistance from the mode parameters. The other constructor decodes a payload
 * using the resolution constants. GenerateBytes scales back by the same constants and clamps each
 * value to the range of its field.
 */
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    /// <summary>
    /// Parameters of the Set Indoor Bike Simulation Parameters op code: wind speed (sint16, 0.001 m/s),
    /// grade (sint16, 0.01 %), rolling resistance coefficient (uint8, 0.0001) and wind resistance coefficient (uint8, 0.01 kg/m).
    /// </summary>
    public class SlopeParams : BaseParams
    {
        public const double WindSpeedResolution = 0.001;
        public const double GradeResolutionPercent = 0.01;
        public const double CrrResolution = 0.0001;
        public const double CwResolution = 0.01;

        /// <summary>
        /// Wind speed in m/s.
        /// </summary>
        public double WindSpeed { get; }

        /// <summary>
        /// Grade as a ratio (0.05 = 5 %), as in <see cref="SimModeParameters"/>.
        /// </summary>
        public double Slope { get; }

        public double RollingResistanceCoefficient { get; }

        /// <summary>
        /// Wind resistance coefficient in kg/m.
        /// </summary>
        public double WindResistanceCoefficient { get; }

        public SlopeParams(SimModeParameters parameters, IDeviceEnvironment environment)
        {
            WindSpeed = environment.WindSpeed;
            Slope = parameters.Slope;
            RollingResistanceCoefficient = environment.RollingResistanceCoefficient;
            WindResistanceCoefficient = parameters.WindResistanceCoefficient;
        }

        public SlopeParams(byte[] data)
            : base(data, 6)
        {
            WindSpeed = BitConvertHelper.ToInt16(data, 0) * WindSpeedResolution;
            // Raw grade counts hundredths of a percent and is divided by 100 once more to become a
            // ratio. For example, raw 500 gives 5 % and a Slope of 0.05.
            Slope = BitConvertHelper.ToInt16(data, 2) * GradeResolutionPercent / 100;
            RollingResistanceCoefficient = BitConvertHelper.ToUInt8(data, 4) * CrrResolution;
            WindResistanceCoefficient = BitConvertHelper.ToUInt8(data, 5) * CwResolution;
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-and-xor mixing wrap on overflow instead of throwing in a
            // checked build.
            unchecked
            {
                int hashCode = WindSpeed.GetHashCode();
                hashCode = (hashCode * 397) ^ Slope.GetHashCode();
                hashCode = (hashCode * 397) ^ RollingResistanceCoefficient.GetHashCode();
                hashCode = (hashCode * 397) ^ WindResistanceCoefficient.GetHashCode();
                return hashCode;
            }
        }

        protected override byte[] GenerateBytes()
        {
            var writer = new MemoryStreamWriter();
            // Clamping pins out-of-range values at the field limit before the cast. For example, a
            // wind speed of 40 m/s gives 40000, which is clamped to 32767.
            writer.Write((short)VTMath.Clamp(WindSpeed / WindSpeedResolution, short.MinValue, short.MaxValue));
            // A Slope of 0.05 gives 0.05 × 100 / 0.01 = 500. The cast truncates toward zero, so a
            // result just under a whole number drops by one.
            writer.Write((short)VTMath.Clamp(Slope * 100 / GradeResolutionPercent, short.MinValue, short.MaxValue));
            // A coefficient of 0.004 gives 40, and anything above 0.0255 is clamped to 255.
            writer.Write((byte)VTMath.Clamp(RollingResistanceCoefficient / CrrResolution, byte.MinValue, byte.MaxValue));
            writer.Write((byte)VTMath.Clamp(WindResistanceCoefficient / CwResolution, byte.MinValue, byte.MaxValue));
            return writer.GetBytes();
        }
    }
}
