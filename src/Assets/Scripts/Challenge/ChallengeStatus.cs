namespace Sydenor.Backend.Challenge
{
    /// <summary>
    /// State of a challenge by its dates.
    /// </summary>
    public enum ChallengeStatus
    {
        Planned,
        Actual,
        Finished,
    }
}
