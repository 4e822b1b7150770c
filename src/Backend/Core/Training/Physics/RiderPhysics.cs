/*
 * Simulates a rider's speed from power by balancing transmitted power against gravity, rolling
 * resistance and aerodynamic drag. Lookup curves, built once in the static constructor, scale drag
 * area and transmission efficiency by slope and bike type and cut drag for drafting. Each instance
 * derives total mass, frontal area and base drag area from rider weight and bike type, and
 * recomputes them when either property changes. CalculateSpeed is the per-step entry point: it
 * calls GetOpposingForce, which reaches GetCdA through GetCw, and turns the net power into a new
 * speed with a kinetic-energy update.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User.Settings;
using PeldaRia.Maths;
using PeldaRia.Maths.Spline;

namespace Sydenor.Backend.Training.Physics
{
    public class RiderPhysics
    {
        public const double RollingResistanceCoefficientWoodenTrack = 0.001;
        public const double RollingResistanceCoefficientSmoothConcrete = 0.002;
        public const double RollingResistanceCoefficientAsphaltRoad = 0.004;
        public const double RollingResistanceCoefficientRoughRoad = 0.008;

        /// <summary>
        /// Road-bike drag-area multiplier on flat ground. It is both the first point of the road
        /// curve in cdAModel and the scale applied in FrontalArea.
        /// </summary>
        private const double BaseRoadBikeScaleFactor = 1.2708;

        public const double DefaultRollingResistanceCoefficient = RollingResistanceCoefficientAsphaltRoad;
        public const double DefaultDragCoefficient = 0.677;
        public const double DefaultBmi = 23.5f;
        public const double DefaultAirDensity = 1.22601;
        public const double DefaultDrivetrainEfficiency = 1;

        public const double MaxSpeed = 20f;

        public const double Gravity = 9.81;

        private static readonly LinearSpline slopeInterpolator;
        /// <summary>
        /// Drafting curves keyed by integer. Here x is the drafting factor from 0 to 1 and y is the
        /// fraction removed from drag area; each instance takes key 0.
        /// </summary>
        private static readonly Dictionary<int, LinearSpline> dfModels = new Dictionary<int, LinearSpline>();
        private static readonly Dictionary<BikeType, LinearSpline> cdAModel = new Dictionary<BikeType, LinearSpline>();
        /// <summary>
        /// Transmission-efficiency curves by bike type. The road curve has a single point, so its
        /// slope is clamped to 0 and read there.
        /// </summary>
        private static readonly Dictionary<BikeType, LinearSpline> pteModel = new Dictionary<BikeType, LinearSpline>();

        private readonly LinearSpline dfModel;

        private double riderWeight;
        private BikeType bikeType;
        private double frontalArea;
        private double baseCdA;

        static RiderPhysics()
        {
            LinearSpline model = new LinearSpline();
            model.AddPoint(1, 0.4);
            model.AddPoint(0.9, 0.3);
            model.AddPoint(0.6, 0.13);
            model.AddPoint(0.3, 0.065);
            model.AddPoint(0, 0);
            dfModels.Add(0, model);

            model = new LinearSpline();
            model.AddPoint(1, 0.45);
            model.AddPoint(0.9, 0.3);
            model.AddPoint(0.6, 0.23);
            model.AddPoint(0.3, 0.1);
            model.AddPoint(0, 0.05);
            dfModels.Add(1, model);

            model = new LinearSpline();
            model.AddPoint(1, 0.55);
            model.AddPoint(0.9, 0.4);
            model.AddPoint(0.6, 0.3);
            model.AddPoint(0.3, 0.2);
            model.AddPoint(0, 0.1);
            dfModels.Add(2, model);

            model = new LinearSpline();
            model.AddPoint(1, 0.75);
            model.AddPoint(0.9, 0.6);
            model.AddPoint(0.6, 0.5);
            model.AddPoint(0.3, 0.4);
            model.AddPoint(0, 0.3);
            dfModels.Add(3, model);

            // The road curve rises from 1.2708 on flat ground to 1.4375 at 6% slope. The
            // time-trial curve starts at 1 and reaches the same 1.4375 there, so on steep climbs
            // both bikes get the same drag area.
            model = new LinearSpline();
            model.AddPoint(0, BaseRoadBikeScaleFactor);
            model.AddPoint(0.03, 1.3542);
            model.AddPoint(0.06, 1.4375);
            cdAModel.Add(BikeType.Road, model);

            model = new LinearSpline();
            model.AddPoint(0, 1);
            model.AddPoint(0.03, 1.1458);
            model.AddPoint(0.06, 1.4375);
            cdAModel.Add(BikeType.TimeTrial, model);

            model = new LinearSpline();
            model.AddPoint(0, 1);
            pteModel.Add(BikeType.Road, model);

            // Time-trial efficiency is 1 up to 3% slope and 0.94 at 8% or steeper, because slope
            // is clamped to this range.
            model = new LinearSpline();
            model.AddPoint(0.03, 1);
            model.AddPoint(0.05, 0.98);
            model.AddPoint(0.08, 0.94);
            pteModel.Add(BikeType.TimeTrial, model);

            // Maps a slope to a smaller effective one: 0.10 gives 0.0807 and 0.20 gives 0.1268.
            slopeInterpolator = new LinearSpline();
            slopeInterpolator.AddPoint(0, 0);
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
            slopeInterpolator.AddPoint(0.2, 0.1268);
        }

        public RiderPhysics(double weight, BikeType bikeType)
        {
            // Stores the converted type, the same as the setter, and the dictionaries are indexed
            // with it.
            this.bikeType = bikeType.SafeConvert(true);
            riderWeight = weight;
            dfModel = dfModels[0];
            SetDerivedProperties();
        }

        public double Crr { get; } = DefaultRollingResistanceCoefficient;

        public double AirDensity { get; } = DefaultAirDensity;

        public double RiderWeight
        {
            get { return riderWeight; }
            set
            {
                if (value != riderWeight)
                {
                    riderWeight = value;
                    SetDerivedProperties();
                }
            }
        }

        public double DragCoefficient => DefaultDragCoefficient;

        public double DrivetrainEfficiency => DefaultDrivetrainEfficiency;

        public BikeType BikeType
        {
            get { return bikeType; }
            set
            {
                if (value.SafeConvert(true) != bikeType)
                {
                    bikeType = value.SafeConvert(true);
                    SetDerivedProperties();
                }
            }
        }

        public double TotalWeight { get; private set; }

        /// <summary>
        /// Road bikes report the stored area scaled by 1.2708, so 0.3252 becomes about 0.4132 m².
        /// GetCdA does not read this property; it applies its road scale through cdAModel.
        /// </summary>
        public double FrontalArea
        {
            get
            {
                if (BikeType == BikeType.TimeTrial)
                {
                    return frontalArea;
                }

                return frontalArea * BaseRoadBikeScaleFactor;
            }
        }

        /// <summary>
        /// Scales power by the transmission factors, subtracts the power lost to opposing forces at
        /// the current speed, and solves ½·m·v₂² = ½·m·v₁² + P·dt. For example, at 10 m/s with 100
        /// W net, one second and 80 kg: 100 + 2·100/80 = 102.5, giving about 10.12 m/s.
        /// </summary>
        public double CalculateSpeed(double currentSpeed, double power, double slope, double draftingFactor, double deltaTime, double frc = 1f)
        {
            double pte = PowerTransmissionEfficiency(slope);
            power *= pte * DrivetrainEfficiency;
            double force;

            // From standstill or a NaN speed no opposing power is taken. With 200 W, one second
            // and 80 kg, all of it accelerates the rider to sqrt(5) ≈ 2.24 m/s.
            if (double.IsNaN(currentSpeed) || currentSpeed <= 0)
            {
                currentSpeed = 0;
                force = power;
            }
            else
            {
                OpposingForce opposingForce = GetOpposingForce(currentSpeed, slope, draftingFactor, frc);
                force = power - opposingForce.Total * currentSpeed;
            }

            var nextSpeedSqr = (currentSpeed * currentSpeed) + (2 * force * deltaTime / TotalWeight);
            // A negative squared speed means the losses exceed the kinetic energy, so the speed
            // becomes 0 instead of the root of a negative number.
            var nextSpeed = nextSpeedSqr < 0 ? 0 : Math.Sqrt(nextSpeedSqr);
            // Without positive power, speeds under 1 m/s drop to 0, so a coasting rider comes to
            // rest.
            if (nextSpeed < 1 && power <= 0) nextSpeed = 0;
            return VTMath.Clamp(nextSpeed, 0, MaxSpeed);
        }

        public OpposingForce GetOpposingForce(double speed, double slope, double draftingFactor, double frc = 1f)
        {
            var weight = TotalWeight * Gravity;
            var gravityForce = slope * weight;

            // frc acts in opposite directions. With frc 0.8, a climb keeps 80% of the gravity
            // force, while a descent or a flat road gets 120%.
            if (slope > 0)
            {
                gravityForce *= frc; // when climbing apply the FRC
            }
            else
            {
                gravityForce *= 2f - frc; // when descending apply inverse FRC
            }

            var rollingResistance = Crr * weight;
            var Cw = GetCw(slope, draftingFactor);
            var aerodynamicDragForce = 0.5f * Cw * (speed * speed) * frc;

            return new OpposingForce(gravityForce, aerodynamicDragForce, rollingResistance);

        }

        /// <summary>
        /// Clamps slope to the bike's curve, scales the base drag area by it, then removes the
        /// drafting fraction. A road bike on flat ground with base 0.2202 gets 0.2798; with
        /// drafting factor 1, the key-0 curve removes 0.4, leaving about 0.168.
        /// </summary>
        public double GetCdA(double slope, double draftingFactor)
        {
            LinearSpline cda = cdAModel[BikeType];
            slope = VTMath.Clamp(slope, cda.FirstX, cda.LastX);
            var currCdA = baseCdA * cda.Y(slope);
            draftingFactor = VTMath.Clamp(draftingFactor, 0, 1);
            if (!(draftingFactor <= 0)) return currCdA * (1 - dfModel.Y(draftingFactor));
            else return currCdA;
        }

        public double GetCw(double slope, double draftingFactor)
        {
            return GetCdA(slope, draftingFactor) * AirDensity;
        }

        public double PowerTransmissionEfficiency(double slope)
        {
            LinearSpline pte = pteModel[BikeType];
            slope = VTMath.Clamp(slope, pte.FirstX, pte.LastX);
            return pte.Y(slope);
        }

        /// <summary>
        /// For a 70 kg rider the estimated height is sqrt(70/23.5) ≈ 1.726 m, the frontal area is
        /// about 0.325 m², and baseCdA is about 0.220.
        /// </summary>
        private void SetDerivedProperties()
        {
            TotalWeight = riderWeight + BikeType.BikeWeight();

            //Estimate an average rider height by weight
            frontalArea = GetFrontalArea(riderWeight, GetHeightEstimate(riderWeight, DefaultBmi));
            baseCdA = frontalArea * DragCoefficient;
        }

        public static double GetHeightEstimate(double weight, double bmi)
        {
            return Math.Sqrt(weight / bmi);
        }

        /// <summary>
        /// Estimate Frontal area of the rider. As per Olds/9 Estimate
        /// </summary>
        /// <returns></returns>
        public static double GetFrontalArea(double weight, double height)
        {
            const double C = 0.0604;
            const double a = 0.725;
            const double b = 0.425;
            const double k = 0.0293;

            // weight is in kg and height is in m;
            return k * Math.Pow(height, a) * Math.Pow(weight, b) + C;
        }

        /// <summary>
        /// Returns non-positive slopes unchanged. Positive slopes are capped at 0.2 and mapped
        /// through slopeInterpolator, so any climb steeper than 20% becomes 0.1268.
        /// </summary>
        public static double FlattenSlope(double slope)
        {
            if (slope <= 0) return slope;

            //limit the slope to avoid exceeded the slope interpolator limits
            slope = Math.Min(slope, 0.2);
            return slopeInterpolator.Y(slope);
        }
    }
}
