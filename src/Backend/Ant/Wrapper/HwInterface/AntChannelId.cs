using System;
using System.Globalization;

namespace Sydenor.Backend.Device.Ant.HwInterface
{
    /// <summary>
    /// Unique identifier of the ANT device providing device number, pairing bit,
    /// device type and transmission type
    /// </summary>
    public class AntChannelId
    {
        public readonly ushort DeviceNumber;
        public readonly bool PairingBit;
        public readonly AntDeviceType DeviceTypeId;
        public readonly byte TransmissionTypeId;

        public AntChannelId(ushort deviceNum, byte deviceType, byte transmissionType)
        {
            DeviceNumber = deviceNum;
            DeviceTypeId = (AntDeviceType) deviceType;
            TransmissionTypeId = transmissionType;
            // The pairing bit is never taken from input, so every instance has it false.
            PairingBit = false;
        }

        public bool Equals(AntChannelId other)
        {
            return DeviceNumber == other.DeviceNumber &&
                   PairingBit == other.PairingBit &&
                   DeviceTypeId == other.DeviceTypeId &&
                   TransmissionTypeId == other.TransmissionTypeId;
        }

        /* Ovrrides buildin Equals method using reference to object
         */
        public override bool Equals(object obj)
        {
            // A null argument or any other type yields false.
            return obj is AntChannelId other && Equals(other);
        }

        /* Overrides buildin function to compute hash
         */
        public override int GetHashCode()
        {
            // Unchecked lets the multiply-and-xor mix wrap on overflow instead of throwing in a
            // checked context.
            unchecked
            {
                var hashCode = DeviceNumber.GetHashCode();
                hashCode = (hashCode * 397) ^ PairingBit.GetHashCode();
                hashCode = (hashCode * 397) ^ (byte) DeviceTypeId;
                hashCode = (hashCode * 397) ^ TransmissionTypeId.GetHashCode();
                return hashCode;
            }
        }

        public override String ToString()
        {
            // Hex fields joined by '-'. For example, type 0x0B, number 0x1234 and transmission 5
            // give "B-1234-5-0".
            return $"{DeviceTypeId:X}-{DeviceNumber:X}-{TransmissionTypeId:X}-{(PairingBit ? 1 : 0)}";
        }

        /* Static method to convert a string to an AntChannelId
         * WARNING: this static method can throw exceptions!
         */
        public static AntChannelId FromString(string address)
        {
            // Parts are type, number and transmission; the fourth part (pairing) is ignored. Fewer
            // than three parts throw IndexOutOfRangeException, and non-hex text throws
            // FormatException or OverflowException.
            var values = address.Split(new[] {'-'}, 4);
            return new AntChannelId(ushort.Parse(values[1], NumberStyles.HexNumber),
                byte.Parse(values[0], NumberStyles.HexNumber),
                byte.Parse(values[2], NumberStyles.HexNumber));
        }
    }
}
