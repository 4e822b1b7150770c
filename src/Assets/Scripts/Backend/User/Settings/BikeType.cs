/*
 * Extension methods that normalize BikeType values, map them to a fixed bike weight, and convert
 * them to and from lowercase string names.
 */
namespace Sydenor.Backend.User.Settings
{
    public static class BikeTypeExtension
    {
        public const double TimeTrialBikeWeight = 9.5;
        public const double RoadBikeWeight = 7.50;

        /// <summary>
        /// Casts the raw byte straight to BikeType, so any byte is accepted; values other than Road
        /// and TimeTrial are then normalized by the overload below.
        /// </summary>
        public static BikeType SafeConvert(this byte value, bool specificValues)
        {
            return SafeConvert((BikeType) value, specificValues);
        }

        public static BikeType SafeConvert(this BikeType value, bool specificValues)
        {
            switch (value)
            {
                case BikeType.Road:
                case BikeType.TimeTrial:
                    return value;
                default:
                    // Any other value, including Unspecified, becomes Road when specificValues
                    // asks for a concrete type, otherwise Unspecified.
                    return specificValues ? BikeType.Road : BikeType.Unspecified;
            }       
        }

        /// <summary>
        /// Only TimeTrial gets 9.5; Road, Unspecified and any other value all get the road weight
        /// of 7.5.
        /// </summary>
        public static double BikeWeight(this BikeType value) => value == BikeType.TimeTrial ? TimeTrialBikeWeight : RoadBikeWeight;

        public static string ConvertToString(this BikeType thiz)
        {
            switch (thiz)
            {
                case BikeType.Road:
                    return "road";
                case BikeType.TimeTrial:
                    return "timetrial";
                default:
                    return "unspecified";
            }
        }

        /// <summary>
        /// Inverse of ConvertToString with exact, case-sensitive matching, so "Road" or null yields
        /// Unspecified.
        /// </summary>
        public static BikeType ToBikeType(this string name)
        {
            switch(name)
            {
                case "road":
                    return BikeType.Road;
                case "timetrial":
                    return BikeType.TimeTrial;
                default:
                    return BikeType.Unspecified;
            }
        }
    }
}
