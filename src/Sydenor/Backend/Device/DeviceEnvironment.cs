/*
 * Holds one shared set of rider and bike parameters for adapters and devices, reached through
 * GetInstance, which creates it on the first call. The weight and circumference setters reject
 * values below their minimum and ignore changes smaller than ComparisionTolerance. TotalWeight
 * adds the user and bike weights, while the rolling resistance coefficient and the wind speed
 * cannot be changed after construction.
 */
using System;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Provides global device environment parameters to device adapters and devices. 
    /// </summary>
    public class DeviceEnvironment : IDeviceEnvironment
    {
        /// <summary>
        /// Created lazily by GetInstance; because the constructor is private, this is the only
        /// instance.
        /// </summary>
        private static DeviceEnvironment instance;

        public SportProfile SportProfile { get; set; }

        private double userWeight;
        private double bikeWeight;
        private double wheelCircumference;

        public const double MinBikeWeight = 6.0;

        // rolling resistance coefficient factors
        public const double RollingResistanceCoefficientWoodenTrack = 0.001;
        public const double RollingResistanceCoefficientSmoothConcrete = 0.002;
        public const double RollingResistanceCoefficientAsphaltRoad = 0.004;
        public const double RollingResistanceCoefficientRoughRoad = 0.008;

        public const double DefaultRollingResistanceCoefficient = RollingResistanceCoefficientAsphaltRoad;
        public const double DefaultWindSpeed = 0.0;
        public const double DefaultWheelCircumference = 2.096; //=700x23c tire

        public const double MinUserWeight = double.Epsilon;
        public const double MinWheelCircumference = double.Epsilon;

        // Used when comparing two floats.
        // https://stackoverflow.com/questions/3874627/floating-point-comparison-functions-for-c-sharp
        public const double ComparisionTolerance = 0.00001;

        public static DeviceEnvironment GetInstance()
        {
            return instance ?? (instance = new DeviceEnvironment());
        }

        private DeviceEnvironment()
        {
            // Defaults are 75 for the user, the road bike weight and the 700x23c circumference,
            // all assigned through the validating setters.
            UserWeight = 75;
            BikeWeight = BikeType.Road.BikeWeight();
            WheelCircumference = DefaultWheelCircumference;
        }

        public double UserWeight
        {
            get => userWeight;
            set
            {
                // Zero or any negative weight throws, since double.Epsilon is the smallest
                // positive double.
                if (value < double.Epsilon)
                {
                    throw new ArgumentOutOfRangeException(nameof(userWeight), value,
                        $"Value must be bigger then {double.Epsilon}");
                }

                // Differences below the tolerance are dropped, e.g. setting 75.000005 when the
                // weight is 75 keeps 75.
                if (Math.Abs(value - userWeight) < ComparisionTolerance)
                {
                    return;
                }

                userWeight = value;
            }
        }

        public double BikeWeight
        {
            get => bikeWeight;
            set
            {
                // e.g. 5.5 throws and 6.0 is accepted.
                if (value < DeviceEnvironment.MinBikeWeight)
                {
                    throw new ArgumentOutOfRangeException(nameof(BikeWeight), value,
                        $"Value must be bigger then {DeviceEnvironment.MinBikeWeight}");
                }

                if (Math.Abs(value - bikeWeight) < ComparisionTolerance)
                {
                    return;
                }

                bikeWeight = value;
            }
        }

        public double WheelCircumference
        {
            get => wheelCircumference;
            set
            {
                if (value < double.Epsilon)
                {
                    throw new ArgumentOutOfRangeException(nameof(WheelCircumference), value,
                        $"Value must be bigger then {double.Epsilon}");
                }

                // A circumference change below the tolerance is ignored, as with the weights.
                if (Math.Abs(value - wheelCircumference) < ComparisionTolerance)
                {
                    return;
                }

                wheelCircumference = value;
            }
        }

        /// <summary>
        /// e.g. a user weight of 75 plus a bike weight of 8 gives 83.
        /// </summary>
        public double TotalWeight => UserWeight + BikeWeight;

        /// <summary>
        /// Fixed at the asphalt coefficient 0.004; there is no setter.
        /// </summary>
        public double RollingResistanceCoefficient { get; } = DefaultRollingResistanceCoefficient;
        
        /// <summary>
        /// Never assigned, so it stays 0.0.
        /// </summary>
        public double WindSpeed { get; }
    }
}
