/*
 * String keys that name user metadata entries for the sport profile, heart rate, and each bike or
 * run sensor. Because they are const, each value is copied into the code that uses it, so a change
 * reaches that code only after a rebuild.
 */
namespace Sydenor.Utils
{
    public static class UserMetadata
    {
        // Sport profile
        public const string SportProfileKey = "sport-profile";

        // Heart rate
        public const string HeartRateKey = "heart";

        // Bike sensors
        public const string CyclingCadenceKey = "cycling-cadence";
        public const string CyclingPowerKey = "cycling-power";
        public const string CyclingTrainerKey = "cycling-trainer";

        // Run sensors
        public const string RunningCadenceKey = "running-cadence";
        public const string RunningSpeedKey = "running-speed";
    }
}
