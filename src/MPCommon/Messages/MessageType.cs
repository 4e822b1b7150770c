namespace MPCommon.Messages
{
    /// <summary>
    /// First byte of every multiplayer message.
    /// </summary>
    public enum MessageType : byte
    {
        /// <summary>Riders' profiles: count byte, then the <see cref="RiderInfo"/> items (reliable).</summary>
        RidersInfo = 1,

        /// <summary>Riders' positions and values: count byte, then the <see cref="RiderRuntimeData"/> items (unreliable).</summary>
        RidersRuntimeData = 2,

        /// <summary>Ids of riders whose <see cref="RiderInfo"/> is wanted: count byte, then the int ids (reliable).</summary>
        RidersInfoRequest = 3,

        /// <summary>Results of one split: index short, count byte, then the <see cref="SplitResult"/> items (reliable).</summary>
        SplitResults = 4,

        /// <summary>Asks the results of one split: index short (reliable).</summary>
        SplitResultsRequest = 5,
    }
}
