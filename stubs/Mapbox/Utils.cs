// Stand-in for Mapbox.Utils: Vector2d (a double-precision 2D vector, used for latitude/longitude pairs and
// Web Mercator meters), Vector2dBounds (a latitude/longitude box) and Mathd. All of the maths is real.
using System;
using System.Globalization;

namespace Mapbox.Utils
{
    [Serializable]
    public struct Vector2d : IEquatable<Vector2d>
    {
        public const double kEpsilon = 1e-5;

        public double x;
        public double y;

        public Vector2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public double this[int index]
        {
            get => index == 0 ? x : index == 1 ? y : throw new IndexOutOfRangeException("Invalid Vector2d index!");
            set
            {
                if (index == 0) x = value;
                else if (index == 1) y = value;
                else throw new IndexOutOfRangeException("Invalid Vector2d index!");
            }
        }

        public static Vector2d zero => new Vector2d(0, 0);
        public static Vector2d one => new Vector2d(1, 1);
        public static Vector2d up => new Vector2d(0, 1);
        public static Vector2d right => new Vector2d(1, 0);

        public double sqrMagnitude => x * x + y * y;
        public double magnitude => Math.Sqrt(sqrMagnitude);

        public Vector2d normalized
        {
            get
            {
                var v = this;
                v.Normalize();
                return v;
            }
        }

        public void Normalize()
        {
            double m = magnitude;
            if (m > kEpsilon) this /= m;
            else this = zero;
        }

        public void Set(double newX, double newY)
        {
            x = newX;
            y = newY;
        }

        public static Vector2d Lerp(Vector2d from, Vector2d to, double t) => LerpUnclamped(from, to, Math.Clamp(t, 0, 1));
        public static Vector2d LerpUnclamped(Vector2d from, Vector2d to, double t) => new Vector2d(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t);

        public static Vector2d MoveTowards(Vector2d current, Vector2d target, double maxDistanceDelta)
        {
            var delta = target - current;
            double m = delta.magnitude;
            return m <= maxDistanceDelta || m == 0 ? target : current + delta / m * maxDistanceDelta;
        }

        public static Vector2d Scale(Vector2d a, Vector2d b) => new Vector2d(a.x * b.x, a.y * b.y);
        public static double Dot(Vector2d a, Vector2d b) => a.x * b.x + a.y * b.y;
        public static double Distance(Vector2d a, Vector2d b) => (a - b).magnitude;
        public static double SqrMagnitude(Vector2d a) => a.sqrMagnitude;

        // Unsigned angle in degrees between the two vectors.
        public static double Angle(Vector2d from, Vector2d to)
        {
            double d = from.magnitude * to.magnitude;
            if (d < kEpsilon) return 0;
            return Math.Acos(Math.Clamp(Dot(from, to) / d, -1, 1)) * 180 / Math.PI;
        }

        public static Vector2d ClampMagnitude(Vector2d vector, double maxLength) => vector.sqrMagnitude > maxLength * maxLength ? vector.normalized * maxLength : vector;
        public static Vector2d Min(Vector2d a, Vector2d b) => new Vector2d(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
        public static Vector2d Max(Vector2d a, Vector2d b) => new Vector2d(Math.Max(a.x, b.x), Math.Max(a.y, b.y));

        public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.x + b.x, a.y + b.y);
        public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.x - b.x, a.y - b.y);
        public static Vector2d operator -(Vector2d a) => new Vector2d(-a.x, -a.y);
        public static Vector2d operator *(Vector2d a, double d) => new Vector2d(a.x * d, a.y * d);
        public static Vector2d operator *(double d, Vector2d a) => new Vector2d(a.x * d, a.y * d);
        public static Vector2d operator /(Vector2d a, double d) => new Vector2d(a.x / d, a.y / d);

        // As for Unity's vectors, equality is approximate.
        public static bool operator ==(Vector2d a, Vector2d b) => SqrMagnitude(a - b) < kEpsilon * kEpsilon;
        public static bool operator !=(Vector2d a, Vector2d b) => !(a == b);

        public bool Equals(Vector2d other) => x.Equals(other.x) && y.Equals(other.y);
        public override bool Equals(object obj) => obj is Vector2d v && Equals(v);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);

        public double[] ToArray() => new[] { x, y };
        public override string ToString() => string.Format(NumberFormatInfo.InvariantInfo, "{0:F5},{1:F5}", x, y);
    }

    // A latitude/longitude box: x is the latitude, y the longitude.
    [Serializable]
    public struct Vector2dBounds
    {
        public Vector2d SouthWest;
        public Vector2d NorthEast;

        public Vector2dBounds(Vector2d sw, Vector2d ne)
        {
            SouthWest = sw;
            NorthEast = ne;
        }

        public double South => SouthWest.x;
        public double West => SouthWest.y;
        public double North => NorthEast.x;
        public double East => NorthEast.y;
        public Vector2d NorthWest => new Vector2d(North, West);
        public Vector2d SouthEast => new Vector2d(South, East);
        public Vector2d Center => new Vector2d((South + North) / 2, (West + East) / 2);

        public bool IsEmpty() => SouthWest.x > NorthEast.x || SouthWest.y > NorthEast.y;

        public void Extend(Vector2d point)
        {
            SouthWest = Vector2d.Min(SouthWest, point);
            NorthEast = Vector2d.Max(NorthEast, point);
        }

        public void Extend(Vector2dBounds bounds)
        {
            Extend(bounds.SouthWest);
            Extend(bounds.NorthEast);
        }

        public bool Contains(Vector2d point) => point.x >= South && point.x <= North && point.y >= West && point.y <= East;

        public override string ToString() => string.Format(NumberFormatInfo.InvariantInfo, "{0},{1}", SouthWest, NorthEast);
    }

    public static class Mathd
    {
        public const double PI = Math.PI;
        public const double Deg2Rad = Math.PI / 180.0;
        public const double Rad2Deg = 180.0 / Math.PI;

        public static double Clamp(double value, double min, double max) => value < min ? min : value > max ? max : value;
        public static double Clamp01(double value) => Clamp(value, 0, 1);
        public static double Lerp(double from, double to, double t) => from + (to - from) * Clamp01(t);
    }
}
