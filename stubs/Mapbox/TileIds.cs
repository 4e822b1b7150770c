// Stand-in for Mapbox.Map's tile ids: the slippy-map tile grid (z, x, y), y counted from the north.
// An unwrapped id may have x outside [0, 2^z) (east or west of the antimeridian); its canonical id wraps x.
using System;

namespace Mapbox.Map
{
    public struct CanonicalTileId : IEquatable<CanonicalTileId>
    {
        public readonly int Z;
        public readonly int X;
        public readonly int Y;

        public CanonicalTileId(int z, int x, int y)
        {
            Z = z;
            X = x;
            Y = y;
        }

        public CanonicalTileId Parent => Z == 0 ? this : new CanonicalTileId(Z - 1, X >> 1, Y >> 1);

        public bool Equals(CanonicalTileId other) => Z == other.Z && X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is CanonicalTileId c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(Z, X, Y);
        public static bool operator ==(CanonicalTileId a, CanonicalTileId b) => a.Equals(b);
        public static bool operator !=(CanonicalTileId a, CanonicalTileId b) => !a.Equals(b);
        public override string ToString() => $"{Z}/{X}/{Y}";
    }

    public struct UnwrappedTileId : IEquatable<UnwrappedTileId>
    {
        public readonly int Z;
        public readonly int X;
        public readonly int Y;

        public UnwrappedTileId(int z, int x, int y)
        {
            Z = z;
            X = x;
            Y = y;
        }

        public CanonicalTileId Canonical
        {
            get
            {
                int n = 1 << Z;
                return new CanonicalTileId(Z, ((X % n) + n) % n, Y);
            }
        }

        public bool Equals(UnwrappedTileId other) => Z == other.Z && X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is UnwrappedTileId u && Equals(u);
        public override int GetHashCode() => HashCode.Combine(Z, X, Y);
        public static bool operator ==(UnwrappedTileId a, UnwrappedTileId b) => a.Equals(b);
        public static bool operator !=(UnwrappedTileId a, UnwrappedTileId b) => !a.Equals(b);
        public override string ToString() => $"{Z}/{X}/{Y}";
    }
}
