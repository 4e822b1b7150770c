/*
 * Workout ratings from New to Premium, and workout kinds; All is -1, outside the 0 to 3 range of
 * the others, so it cannot collide with a real type.
 */
namespace Sydenor.Backend.Workout
{
    public enum WorkoutCertification
    {
        New = 0,
        Poor = 1,
        Verified = 2,
        Certified = 3,
        Premium = 4
    }

    public enum WorkoutType
    {
        All = -1,
        Power = 0,
        PowerWeight = 1,
        FTP = 2,
        Slope = 3
    }
}
