/*
 * State of a rider, sent as the last byte of RiderRuntimeData.
 */
namespace MPCommon.Messages
{
    public enum RiderStatus : byte
    {
        Prepared = 0,
        Running = 1,
        Paused = 2,
        Finished = 3,
        Disconnected = 4,
    }
}
