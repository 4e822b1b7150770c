/*
 * Kind of a room, sent as one byte by RoomId.
 */
namespace MPCommon.Messages
{
    public enum RideKind : byte
    {
        Route = 0,
        OnlineRace = 1,
    }
}
