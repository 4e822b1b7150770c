namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// Training that an activity was recorded in.
    /// </summary>
    public enum ActivityTrainingType
    {
        Route,
        Workout,
        FreeRide,
        FTPTest,
        OnlineRace,
    }
}
