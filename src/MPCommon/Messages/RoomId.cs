using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    /// <summary>
    /// A room of the multiplayer server: the riders of one route, or of one online race / group ride.
    /// </summary>
    public readonly struct RoomId
    {
        public RideKind Kind { get; }
        public int Id { get; }

        public RoomId(RideKind kind, int id)
        {
            Kind = kind;
            Id = id;
        }

        public void Serialize(NetDataWriter writer)
        {
            writer.Put((byte) Kind);
            writer.Put(Id);
        }

        public static RoomId Deserialize(NetDataReader reader)
        {
            var kind = (RideKind) reader.GetByte();
            return new RoomId(kind, reader.GetInt());
        }

        public override string ToString()
        {
            return Kind + ":" + Id;
        }
    }
}
