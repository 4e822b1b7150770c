using System;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    /// <summary>
    /// Current values of a rider in a room, sent every period. Serialized in <see cref="Size"/> bytes:
    /// id (int), time (uint, ms), distance (float, m), speed (ushort, cm/s), power (ushort, W), cadence (byte, rpm,
    /// 255 = none) and status (byte).
    /// </summary>
    public class RiderRuntimeData
    {
        public const int Size = 18;

        /// <summary>
        /// Value of <see cref="CadenceInner"/> when the rider has no cadence.
        /// </summary>
        public const byte NoCadence = 255;

        public int Id { get; set; }

        /// <summary>
        /// Riding time in milliseconds (event time for online races and group rides, 0 otherwise).
        /// </summary>
        public uint Time { get; set; }

        public float Distance { get; set; }
        public float Speed { get; set; }
        public float Power { get; set; }
        public RiderStatus Status { get; set; }

        /// <summary>
        /// Cadence as sent: whole rpm, <see cref="NoCadence"/> when there is none.
        /// </summary>
        public byte CadenceInner { get; set; } = NoCadence;

        /// <summary>
        /// Cadence in rpm, NaN when there is none.
        /// </summary>
        public float Cadence
        {
            get => CadenceInner == NoCadence ? float.NaN : CadenceInner;
            set => CadenceInner = float.IsNaN(value) || value < 0
                ? NoCadence
                : (byte) Math.Min(Math.Round(value), NoCadence - 1);
        }

        public void Serialize(NetDataWriter writer)
        {
            writer.Put(Id);
            writer.Put(Time);
            writer.Put(Distance);
            writer.Put(ToUShort(Speed * 100f));
            writer.Put(ToUShort(Power));
            writer.Put(CadenceInner);
            writer.Put((byte) Status);
        }

        public void Deserialize(NetDataReader reader)
        {
            Id = reader.GetInt();
            Time = reader.GetUInt();
            Distance = reader.GetFloat();
            Speed = reader.GetUShort() / 100f;
            Power = reader.GetUShort();
            CadenceInner = reader.GetByte();
            Status = (RiderStatus) reader.GetByte();
        }

        private static ushort ToUShort(float value)
        {
            if (float.IsNaN(value) || value <= 0)
            {
                return 0;
            }

            return (ushort) Math.Min(Math.Round(value), ushort.MaxValue);
        }
    }
}
