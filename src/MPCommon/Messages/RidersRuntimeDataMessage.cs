/*
 * Carries the runtime data of several riders: a type byte, a count byte, then
 * RiderRuntimeData.Size (18) bytes per rider. For example, 3 riders take 2 + 3 × 18 = 56 bytes.
 * The type byte is read by the caller before Deserialize.
 */
using System.Collections.Generic;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public class RidersRuntimeDataMessage
    {
        public List<RiderRuntimeData> RidersData { get; } = new List<RiderRuntimeData>();

        public void Serialize(NetDataWriter writer)
        {
            writer.Put((byte) MessageType.RidersRuntimeData);
            // The count is one byte, as reserved by MessageTypeExtension.HeaderSize.
            writer.Put((byte) RidersData.Count);
            foreach (var data in RidersData)
            {
                data.Serialize(writer);
            }
        }

        /// <summary>
        /// Reads the message after its type byte.
        /// </summary>
        public void Deserialize(NetDataReader reader)
        {
            // Items are appended; RidersData is not cleared before reading.
            int count = reader.GetByte();
            for (int i = 0; i < count; i++)
            {
                var data = new RiderRuntimeData();
                data.Deserialize(reader);
                RidersData.Add(data);
            }
        }
    }
}
