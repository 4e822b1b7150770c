using MPCommon.Messages;

namespace MPCommon
{
    /// <summary>
    /// The side of the application that a <see cref="Client"/> works for in a route room:
    /// it fills the messages to send and takes the received ones.
    /// </summary>
    public interface IRouteClientWorker
    {
        /// <summary>
        /// The room to join.
        /// </summary>
        RoomId RoomId { get; }

        void FillRidersInfo(RidersInfoMessage msg);

        void FillRidersRuntimeData(RidersRuntimeDataMessage msg);

        void UpdateRidersInfo(RidersInfoMessage msg);

        /// <summary>
        /// Takes received runtime data; the ids of unknown riders added to <paramref name="infoRequestMsg"/> are asked from the server.
        /// </summary>
        void UpdateRidersRuntimeData(RidersRuntimeDataMessage msg, RidersInfoRequestMessage infoRequestMsg);
    }
}
