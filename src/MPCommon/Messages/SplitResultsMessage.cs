using System.Collections.Generic;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    /// <summary>
    /// Results of the split <see cref="Index"/> of an online race (the last split is the finish).
    /// </summary>
    public class SplitResultsMessage
    {
        public short Index { get; set; } = -1;

        public List<SplitResult> Results { get; } = new List<SplitResult>();

        public void AddResult(SplitResult result)
        {
            Results.Add(result);
        }

        public void Serialize(NetDataWriter writer)
        {
            writer.Put((byte) MessageType.SplitResults);
            writer.Put(Index);
            writer.Put((byte) Results.Count);
            foreach (var result in Results)
            {
                result.Serialize(writer);
            }
        }

        /// <summary>
        /// Reads the message after its type byte.
        /// </summary>
        public void Deserialize(NetDataReader reader)
        {
            Index = reader.GetShort();
            int count = reader.GetByte();
            for (int i = 0; i < count; i++)
            {
                var result = new SplitResult();
                result.Deserialize(reader);
                Results.Add(result);
            }
        }
    }
}
