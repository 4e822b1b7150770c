/*
 * Writes and reads a rider profile field by field with LiteNetLib. Deserialize must read in
 * exactly the order Serialize writes, because the reader has no field markers. A field added or
 * moved on one side alone shifts every later value. The fixed part is 23 bytes: int id 4, bool 1,
 * gender 1, two colours 3 each, ushort jersey 2, byte bike 1 and two floats 4 each. The six
 * strings add their encoded length on top.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    /// <summary>
    /// Profile of a rider in a room: sent when the rider joins and whenever others ask for it.
    /// </summary>
    public class RiderInfo
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public bool IsRace { get; set; }
        public RiderGender Gender { get; set; }
        public MPColor Color { get; set; }
        public MPColor ColorSkin { get; set; }
        public ushort JerseyId { get; set; }
        public byte BikeId { get; set; }
        public float Weight { get; set; }
        public float Ftp { get; set; }
        public string AvatarUrl { get; set; }
        public string CountryCode { get; set; }
        public string Team { get; set; }

        public void Serialize(NetDataWriter writer)
        {
            writer.Put(Id);
            writer.Put(Username);
            writer.Put(Firstname);
            writer.Put(Lastname);
            writer.Put(IsRace);
            // The enum is written as its underlying byte.
            writer.Put((byte) Gender);
            // Each colour adds three bytes, first Color and then ColorSkin.
            Color.Serialize(writer);
            ColorSkin.Serialize(writer);
            writer.Put(JerseyId);
            writer.Put(BikeId);
            writer.Put(Weight);
            writer.Put(Ftp);
            writer.Put(AvatarUrl);
            writer.Put(CountryCode);
            writer.Put(Team);
        }

        public void Deserialize(NetDataReader reader)
        {
            Id = reader.GetInt();
            Username = reader.GetString();
            Firstname = reader.GetString();
            Lastname = reader.GetString();
            IsRace = reader.GetBool();
            // The byte is turned back into the enum by a plain cast.
            Gender = (RiderGender) reader.GetByte();
            Color = MPColor.Deserialize(reader);
            ColorSkin = MPColor.Deserialize(reader);
            // These sizes must match the types written: ushort, byte and then two floats.
            JerseyId = reader.GetUShort();
            BikeId = reader.GetByte();
            Weight = reader.GetFloat();
            Ftp = reader.GetFloat();
            AvatarUrl = reader.GetString();
            CountryCode = reader.GetString();
            Team = reader.GetString();
        }
    }
}
