/*
 * Carries a list of rider profiles. On the wire it is a type byte, a count byte, then each
 * RiderInfo in list order. Deserialize expects the caller to have read the type byte already.
 */
using System.Collections.Generic;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public class RidersInfoMessage
    {
        public List<RiderInfo> Riders { get; } = new List<RiderInfo>();

        public void Serialize(NetDataWriter writer)
        {
            writer.Put((byte) MessageType.RidersInfo);
            // Only one byte holds the count, so the item count must fit in a byte.
            writer.Put((byte) Riders.Count);
            foreach (var rider in Riders)
            {
                rider.Serialize(writer);
            }
        }

        /// <summary>
        /// Reads the message after its type byte.
        /// </summary>
        public void Deserialize(NetDataReader reader)
        {
            // Riders is not cleared first, so a reused instance keeps its earlier riders.
            int count = reader.GetByte();
            for (int i = 0; i < count; i++)
            {
                var rider = new RiderInfo();
                rider.Deserialize(reader);
                Riders.Add(rider);
            }
        }
    }
}
