namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// Kind of the ride recorded in an activity.
    /// </summary>
    public enum ActivityType
    {
        Normal,
        Warmup,
        Cooldown,
        ErgoFriendAR,
        ErgoFriendArDistance,
    }
}
