/*
 * Converts ActivityTrainingType to its wire string and back. The mapping is case-sensitive and the
 * two defaults differ. An unknown enum value becomes "unknown", while any unmatched string,
 * including "unknown", "Route" or null, becomes Route, so "unknown" does not round-trip. Because
 * null goes to the default branch of the switch, it also yields Route.
 */
namespace Sydenor.Backend.Activity
{
    public static class ActivityTrainingTypeExtension
    {
        public static string ConvertToString(this ActivityTrainingType thiz)
        {
            string res;
            switch (thiz)
            {
                case ActivityTrainingType.Route:
                    res = "route";
                    break;
                case ActivityTrainingType.Workout:
                    res = "workout";
                    break;
                case ActivityTrainingType.FreeRide:
                    res = "freeride";
                    break;
                case ActivityTrainingType.FTPTest:
                    res = "ftpTest";
                    break;
                case ActivityTrainingType.OnlineRace:
                    res = "onlineRace";
                    break;
                default:
                    res = "unknown";
                    break;
            }

            return res;
        }

        public static ActivityTrainingType ToActivityTrainingType(this string name)
        {
            switch (name)
            {
                case "route":
                    return ActivityTrainingType.Route;
                case "workout":
                    return ActivityTrainingType.Workout;
                case "freeride":
                    return ActivityTrainingType.FreeRide;
                case "ftpTest":
                    return ActivityTrainingType.FTPTest;
                case "onlineRace":
                    return ActivityTrainingType.OnlineRace;
                default:
                    return ActivityTrainingType.Route;
            }
        }
    }
}
