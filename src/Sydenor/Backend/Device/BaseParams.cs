/*
 * Base for parameter objects defined by their byte encoding. Subclasses either pass fixed-length
 * bytes to the constructor or produce them lazily through GenerateBytes. Equality compares the
 * runtime type and then the byte content.
 */
using System;
using System.Linq;

namespace Sydenor.Backend.Device
{
    public abstract class BaseParams : IEquatable<BaseParams>
    {
        private byte[] byteData;

        public byte[] ByteData
        {
            // Generated on the first read and cached, so later reads return the same array.
            get => byteData ?? (byteData = GenerateBytes());
            private set => byteData = value;
        }

        protected BaseParams()
        {
        }

        protected BaseParams(byte[] data, int requiredSize)
        {
            CheckAndSetByteData(data, requiredSize);
        }

        public bool Equals(BaseParams other)
        {
            // Params with equal bytes but different concrete types are not equal, and null gives
            // false.
            return GetType() == other?.GetType() && other.ByteData.SequenceEqual(ByteData);
        }

        public override bool Equals(object other)
        {
            return Equals(other as BaseParams);
        }

        protected abstract byte[] GenerateBytes();

        public static bool operator ==(BaseParams p1, BaseParams p2)
        {
            // Two nulls compare equal and a single null compares unequal; otherwise the result
            // comes from Equals.
            return ReferenceEquals(p1, p2) || !ReferenceEquals(p1, null) && !ReferenceEquals(p2, null) && p1.Equals(p2);
        }

        public static bool operator !=(BaseParams p1, BaseParams p2)
        {
            return !(p1 == p2);
        }

        private void CheckAndSetByteData(byte[] data, int requiredSize)
        {
            // e.g. requiredSize 4 with a 3-byte array throws ArgumentException.
            if (data == null || data.Length != requiredSize)
            {
                throw new ArgumentException($"{nameof(data)} must be {requiredSize} bytes long");
            }

            ByteData = data;
        }
    }
}
