namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// Sport of an activity, by its API id.
    /// </summary>
    public enum ActivitySportId
    {
        ErgoCycling = 19,
        ErgoRunning = 20,
    }
}
