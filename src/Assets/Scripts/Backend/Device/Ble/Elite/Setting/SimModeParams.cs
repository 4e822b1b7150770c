/*
 * Holds simulation settings for the Elite brake and encodes them as raw fixed-point fields. The
 * short constructor takes slope and wind resistance from the command, and rolling resistance and
 * wind speed from the device environment, with no drafting. Values are kept in physical units and
 * are only quantised and clamped in GenerateBytes.
 */
#region

using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;
using PeldaRia.Utils.Units;

#endregion

namespace Sydenor.Backend.Device.Ble.Elite
{
    public class SimModeParams : BaseParams
    {
        /// <summary>
        /// Raw ranges and step sizes of the encoded fields. Each physical value is divided by its
        /// step and clamped into its raw range.
        /// </summary>
        public const ushort MinRawSlope = 0;
        public const ushort MaxRawSlope = 45000;
        public const double SlopeResolutionPercent = 0.01;

        public const ushort MinRawCrr = 0;
        public const ushort MaxRawCrr = 127;
        public const double CrrResolution = 0.00005;
        
        public const ushort MinRawCw = 0;
        public const ushort MaxRawCw = 186;
        public const double CwResolution = 0.01;

        public const ushort MinRawWindSpeed = 0;
        public const ushort MaxRawWindSpeed = 254;
        public const double WindResolutionKmh = 1;

        public const ushort MinRawDf = 0;
        public const ushort MaxRawDf = 100;
        public const double DfResolution = 0.01;
        public const double NoDrafting = 1.0;

        public double Slope { get; }
        public double RollingResistanceCoefficient { get; }
        public double WindResistanceCoefficient { get; }
        public double WindSpeed { get; }

        public double DraftingFactor { get; }

        public SimModeParams(SimModeParameters parameters, IDeviceEnvironment environment)
            : this(parameters.Slope, environment.RollingResistanceCoefficient,
                parameters.WindResistanceCoefficient, environment.WindSpeed, NoDrafting)
        {
        }

        public SimModeParams(double slope, double rollingResistanceCoefficient, double windResistanceCoefficient,
            double windSpeed, double draftingFactor)
        {
            // Slope is scaled by 100, so 0.05 is stored as 5.
            Slope = slope * 100;
            RollingResistanceCoefficient = rollingResistanceCoefficient;
            WindResistanceCoefficient = windResistanceCoefficient;
            // Wind speed arrives in metres per second and is kept in km/h, so 2 m/s becomes 7.2.
            WindSpeed = UnitConverter.ConvertSpeed(windSpeed, Unit.MetersPerSecond, Unit.KilometersPerHour);
            DraftingFactor = draftingFactor;
        }

        protected override byte[] GenerateBytes()
        {
            // Slope is offset by 200 before quantising, so 5 gives (5 + 200) / 0.01 = 20500. The
            // raw range 0..45000 covers slopes from -200 to 250.
            var rawSlope = (ushort) VTMath.Clamp((Slope + 200) / SlopeResolutionPercent, MinRawSlope, MaxRawSlope);
            // For example, a coefficient of 0.004 gives 0.004 / 0.00005 = 80; anything above 127
            // raw is clamped.
            var rawCrr = (byte) VTMath.Clamp(RollingResistanceCoefficient / CrrResolution, MinRawCrr, MaxRawCrr);
            var rawCw = (byte) VTMath.Clamp(WindResistanceCoefficient / CwResolution, MinRawCw, MaxRawCw);
            // Wind is offset by 127 so negative speeds fit in a byte: 7.2 km/h gives 134.2, and
            // the range covers -127 to 127 km/h.
            var rawWindSpeed = (byte) VTMath.Clamp(WindSpeed + 127, MinRawWindSpeed, MaxRawWindSpeed);

            // NoDrafting, 1.0, encodes as 100, the top of the range.
            var rawDf = (byte) VTMath.Clamp(DraftingFactor / DfResolution, MinRawDf, MaxRawDf);

            // Field order: 16-bit slope, then rolling resistance, wind resistance, wind speed and
            // drafting factor as one byte each.
            var writer = new MemoryStreamWriter();
            writer.Write(rawSlope);
            writer.Write(rawCrr);
            writer.Write(rawCw);
            writer.Write(rawWindSpeed);
            writer.Write(rawDf);
            return writer.GetBytes();
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes all five fields with the multiply-by-397 pattern; unchecked lets the
                // products wrap instead of throwing.
                int hashCode = WindSpeed.GetHashCode();
                hashCode = (hashCode * 397) ^ Slope.GetHashCode();
                hashCode = (hashCode * 397) ^ RollingResistanceCoefficient.GetHashCode();
                hashCode = (hashCode * 397) ^ WindResistanceCoefficient.GetHashCode();
                hashCode = (hashCode * 397) ^ DraftingFactor.GetHashCode();
                return hashCode;
            }
        }
    }
}
