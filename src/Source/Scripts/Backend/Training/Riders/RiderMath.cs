using System;
using System.Collections.Generic;
using PeldaRia.Maths;
using PeldaRia.Maths.Spline;
using Sydenor.Backend.User.Settings;
using static Sydenor.Backend.User.Settings.BikeType;

namespace Sydenor.Backend.Training.Riders
{

    /// <summary>
    /// Physics helpers for rider speed. Speeds are in m/s, mass in kg, power in W, and slopes are
    /// ratios (0.05 = 5 %).
    /// </summary>
    public static class RiderMath
    {
        public const double G = 9.81; //meters/second^2 
        public const double DrivetrainEfficiency = 1.0;
        /// <summary>
        /// In m/s, i.e. 72 km/h; CalcSpeed never returns more.
        /// </summary>
        public const double MaxSpeed = 20;
        private static readonly LinearSpline slopeInterpolator;

        private static readonly Dictionary<int, LinearSpline> draftingFactorInterpolator = new Dictionary<int, LinearSpline>();
        private static readonly Dictionary<BikeType, LinearSpline> cdAInterpolator = new Dictionary<BikeType, LinearSpline>();
        private static readonly Dictionary<BikeType, LinearSpline> powerTransmissionEfficiencyInterpolator = new Dictionary<BikeType, LinearSpline>();

        /// constructor
        static RiderMath()
        {
            // Maps drafting factor (0..1) to a fractional CdA reduction. For example, 0.6 gives
            // 0.13, so CdA is multiplied by 0.87.
            var interpolator = new LinearSpline();
            interpolator.AddPoint(1.0, 0.4);
            interpolator.AddPoint(0.9, 0.3);
            interpolator.AddPoint(0.6, 0.13);
            interpolator.AddPoint(0.3, 0.065);
            interpolator.AddPoint(0.0, 0.0);

            draftingFactorInterpolator.Add(0, interpolator);

            interpolator = new LinearSpline();
            interpolator.AddPoint(1.0, 0.45);
            interpolator.AddPoint(0.9, 0.3);
            interpolator.AddPoint(0.6, 0.23);
            interpolator.AddPoint(0.3, 0.10);
            interpolator.AddPoint(0.0, 0.05);

            draftingFactorInterpolator.Add(1, interpolator);

            interpolator = new LinearSpline();
            interpolator.AddPoint(1.0, 0.55);
            interpolator.AddPoint(0.9, 0.4);
            interpolator.AddPoint(0.6, 0.3);
            interpolator.AddPoint(0.3, 0.2);
            interpolator.AddPoint(0.0, 0.1);

            draftingFactorInterpolator.Add(2, interpolator);

            interpolator = new LinearSpline();
            interpolator.AddPoint(1.0, 0.75);
            interpolator.AddPoint(0.9, 0.6);
            interpolator.AddPoint(0.6, 0.5);
            interpolator.AddPoint(0.3, 0.4);
            interpolator.AddPoint(0.0, 0.3);

            draftingFactorInterpolator.Add(3, interpolator);

            // Road bike CdA by slope: 0.305 on the flat, rising to 0.345 at 6 %. Steeper slopes
            // are clamped to 0.345.
            interpolator = new LinearSpline();
            interpolator.AddPoint(0.0, 0.305);
            interpolator.AddPoint(0.03, 0.325);
            interpolator.AddPoint(0.06, 0.345);

            cdAInterpolator.Add(Road, interpolator);

            // Time-trial bike starts lower but reaches the road value at 6 %.
            interpolator = new LinearSpline();
            interpolator.AddPoint(0.0, 0.24);
            interpolator.AddPoint(0.03, 0.275);
            interpolator.AddPoint(0.06, 0.345);

            cdAInterpolator.Add(Tt, interpolator);

            // A single point, so after clamping the road efficiency is 1.0 at every slope.
            interpolator = new LinearSpline();
            interpolator.AddPoint(0.0, 1.0);
            powerTransmissionEfficiencyInterpolator.Add(Road, interpolator);

            // Time-trial efficiency is 1.0 up to 3 % and falls to 0.94 at 8 % and beyond.
            interpolator = new LinearSpline();
            interpolator.AddPoint(0.03, 1.0);
            interpolator.AddPoint(0.05, 0.98);
            interpolator.AddPoint(0.08, 0.94);
            powerTransmissionEfficiencyInterpolator.Add(Tt, interpolator);

            // Maps a real slope to a gentler one for FlattenSlope; for example, 0.10 becomes
            // 0.0807.
            slopeInterpolator = new LinearSpline();
            slopeInterpolator.AddPoint(0.0, 0.0);
            slopeInterpolator.AddPoint(0.02, 0.02);
            slopeInterpolator.AddPoint(0.03, 0.0287);
            slopeInterpolator.AddPoint(0.04, 0.0373);
            slopeInterpolator.AddPoint(0.05, 0.047);
            slopeInterpolator.AddPoint(0.06, 0.0537);
            slopeInterpolator.AddPoint(0.07, 0.0614);
            slopeInterpolator.AddPoint(0.08, 0.0686);
            slopeInterpolator.AddPoint(0.09, 0.0751);
            slopeInterpolator.AddPoint(0.1, 0.0807);
            slopeInterpolator.AddPoint(0.11, 0.0862);
            slopeInterpolator.AddPoint(0.12, 0.0914);
            slopeInterpolator.AddPoint(0.14, 0.1012);
            slopeInterpolator.AddPoint(0.15, 0.1059);
            slopeInterpolator.AddPoint(0.16, 0.1104);
            slopeInterpolator.AddPoint(0.18, 0.1188);
            slopeInterpolator.AddPoint(0.20, 0.1268);
        }

        #region Computing

        /// <remarks>
        /// Computes speed of rider according to consumed power
        /// </remarks>
        /// <param name="currentSpeed">latest speed</param>
        /// <param name="slope">slope of the road</param>
        /// <param name="weight">rider + bike mass (kg)</param>
        /// <param name="power">consumed power (W)</param>
        /// <param name="crr">coefficient of rolling resistance</param>
        /// <param name="cw">coefficient of air resistance</param>
        /// <param name="efficiency">transmission effectivity</param>
        /// <param name="deltaTime">simulation time step in seconds</param>
        /// <param name="frc">road resistance coefficient: 1 = normal output, -1 = extreme direction change on firm road</param>
        /// <returns>Speed of rider in m/s</returns>
        public static double CalcSpeed(double currentSpeed, double slope, double weight, double power, double crr, double cw, double efficiency, double deltaTime, double frc = 1.0)
        {
            // A zero weight would divide by zero below and NaN would spread into the speed, so
            // both throw ArgumentException.
            if (double.IsNaN(weight) || weight <= 0)
                throw new ArgumentException(
                    $"Weight parameter must be valid positive number. Value {weight} passed", nameof(weight));

            power = power * efficiency;

            double force;
            // From standstill or a NaN speed, no resistance is subtracted and all power goes into
            // acceleration.
            if (double.IsNaN(currentSpeed) || currentSpeed <= 0.0)
            {
                currentSpeed = 0.0;
                force = power;
            }
            else
            {
                var speedForce = Force(currentSpeed, slope, weight, crr, cw, frc);
                var needPower = speedForce.Total * currentSpeed;

                // force holds a power surplus in W, not a force.
                force = (power - needPower);
            }

            // Kinetic energy balance: v² grows by 2·P·dt/m. From rest, 200 W, 80 kg and 0.1 s give
            // v² = 0.5, so speed ≈ 0.71 m/s.
            var v2 = currentSpeed * currentSpeed + 2.0 * force * deltaTime / weight;
            var speed = v2 < 0.0 ? 0.0 : Math.Sqrt(v2);

            // Below 1 m/s without positive power the rider stops outright instead of creeping.
            if (speed < 1.0 && power <= 0.0)
            {
                speed = 0.0;
            }

            return speed.Clamp(0.0, MaxSpeed);
        }

        /// <remarks>
        /// Computes force needed to overcome resistance.
        /// </remarks>
        /// <param name="speed">latest speed in m/s</param>
        /// <param name="slope">slope of the road</param>
        /// <param name="weight">rider + bike mass (kg)</param>
        /// <param name="crr">coefficient of rolling resistance</param>
        /// <param name="cw">coefficient of air resistance</param>
        /// <param name="frc">road resistance coefficient: 1 = normal output, -1 = extreme direction change on firm road</param>
        /// <returns></returns>
        public static OpposingForce Force(double speed, double slope, double weight, double crr, double cw, double frc = 1.0)
        {
            var gravitation = weight * G;
            var slopeForce = slope * gravitation;
            // frc scales uphill slope force directly and downhill force by 2 − frc. With frc 1
            // both stay as they are; with frc −1 uphill is negated and downhill tripled.
            if (slope > 0)
            {
                slopeForce *= frc;
            }
            else
            {
                slopeForce *= 2.0 - frc;
            }

            // Rolling force depends on neither slope nor speed.
            var rollForce = crr * gravitation;

            var airForce = 0.5 * cw * (speed * speed) * frc;

            return new OpposingForce(slopeForce, airForce, rollForce);
        }

        /// <summary>
        /// Gets rear transmission efficiency for bike type.
        /// </summary>
        /// <param name="bikeType">bike type</param>
        /// <param name="slope">current slope</param>
        /// <returns>efficiency of the power transmission</returns>
        public static double PowerTransmissionEfficiency(BikeType bikeType, double slope)
        {
            // The dictionaries hold only Road and Tt, so SafeConvert must yield one of them or the
            // lookup throws KeyNotFoundException.
            bikeType = bikeType.SafeConvert(true);
            var efficiencyInterpolator = powerTransmissionEfficiencyInterpolator[bikeType];
            // Clamping keeps the lookup inside the spline's range, so out-of-range slopes take the
            // end values.
            slope = slope.Clamp(efficiencyInterpolator.FirstX, efficiencyInterpolator.LastX);
            var crr = efficiencyInterpolator.Y(slope);
            return crr * DrivetrainEfficiency;
        }

        /// <summary>
        /// Computes coefficient of air resistance for bike profiles, front wind is used as measured for road bike.
        /// </summary>
        /// <param name="bikeType">bike type</param>
        /// <param name="slope">is current slope expressed as ratio</param>
        /// <param name="draftingFactor">drafting factor, 0...1, 0 = no drafting, 1 = maximum drafting</param>
        /// <returns>Coefficient profile for air resistance</returns>
        public static double ComputeCw(BikeType bikeType, double slope, double draftingFactor)
        {
            // Scales CdA by the fixed factor 1.22601 to get the cw used in Force.
            return ComputeCdA(bikeType, slope, draftingFactor) * 1.22601;
        }

        /// <summary>
        /// Computes coefficient of air resistance for bike profiles, front wind is used as measured for road bike.
        /// </summary>
        /// <param name="bikeType">bike type</param>
        /// <param name="slope">is current slope expressed as ratio</param>
        /// <param name="draftingFactor">drafting factor, 0...1, 0 = no drafting, 1 = maximum drafting</param>
        /// <returns>Coefficient profile for air resistance</returns>
        public static double ComputeCdA(BikeType bikeType, double slope, double draftingFactor)
        {
            bikeType = bikeType.SafeConvert(true);
            var cdAInterpolator = RiderMath.cdAInterpolator[bikeType];
            slope = slope.Clamp(cdAInterpolator.FirstX, cdAInterpolator.LastX);
            var cda = cdAInterpolator.Y(slope);

            // Drafting 0 returns the plain CdA. A road bike on the flat at full drafting gives
            // 0.305 × (1 − 0.4) = 0.183.
            draftingFactor = draftingFactor.Clamp(0.0, 1.0);
            if (draftingFactor > 0.0)
            {
                var newCda = cda * (1.0 - DraftingCdAInterpolator.Y(draftingFactor));
                return newCda;
            }

            return cda;
        }

        public static double FlattenSlope(double slope)
        {
            // Descents and flat pass through unchanged. Climbs are capped at 0.2, which maps to
            // 0.1268.
            if (slope <= 0.0)
            {
                return slope;
            }

            slope = Math.Min(slope, 0.2);
            return slopeInterpolator.Y(slope);
        }

        private static LinearSpline DraftingCdAInterpolator => draftingFactorInterpolator[0];

        #endregion
    }
}
