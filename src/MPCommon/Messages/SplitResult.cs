using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    /// <summary>
    /// Time of a rider at a split, in milliseconds from the start.
    /// </summary>
    public class SplitResult
    {
        public int RiderId { get; set; }
        public uint Time { get; set; }

        public void Serialize(NetDataWriter writer)
        {
            writer.Put(RiderId);
            writer.Put(Time);
        }

        public void Deserialize(NetDataReader reader)
        {
            RiderId = reader.GetInt();
            Time = reader.GetUInt();
        }
    }
}
