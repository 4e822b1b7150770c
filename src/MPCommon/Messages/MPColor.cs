/*
 * Holds an RGB colour as three bytes. Serialize writes R, G, B in that order, and Deserialize
 * reads them back in the same order, so each colour takes exactly three bytes of a message.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    /// <summary>
    /// A colour sent as three bytes.
    /// </summary>
    public readonly struct MPColor
    {
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public MPColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public void Serialize(NetDataWriter writer)
        {
            writer.Put(R);
            writer.Put(G);
            writer.Put(B);
        }

        public static MPColor Deserialize(NetDataReader reader)
        {
            // Each GetByte advances the reader, so these reads must stay in R, G, B order to match
            // Serialize.
            byte r = reader.GetByte();
            byte g = reader.GetByte();
            return new MPColor(r, g, reader.GetByte());
        }
    }
}
