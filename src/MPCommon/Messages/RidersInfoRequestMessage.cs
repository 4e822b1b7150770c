using System.Collections.Generic;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    /// <summary>
    /// Asks the server for the <see cref="RiderInfo"/> of riders known only by their runtime data or results.
    /// </summary>
    public class RidersInfoRequestMessage
    {
        private readonly List<int> riderIds = new List<int>();

        public IReadOnlyList<int> RiderIds => riderIds;

        public void AddRiderId(int riderId)
        {
            if (!riderIds.Contains(riderId))
            {
                riderIds.Add(riderId);
            }
        }

        public void Serialize(NetDataWriter writer)
        {
            writer.Put((byte) MessageType.RidersInfoRequest);
            writer.Put((byte) riderIds.Count);
            foreach (var id in riderIds)
            {
                writer.Put(id);
            }
        }

        /// <summary>
        /// Reads the message after its type byte.
        /// </summary>
        public void Deserialize(NetDataReader reader)
        {
            int count = reader.GetByte();
            for (int i = 0; i < count; i++)
            {
                AddRiderId(reader.GetInt());
            }
        }
    }
}
