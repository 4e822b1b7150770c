/*
 * Holds four padding values, with sums per axis and value equality over all four fields; no
 * tolerance is applied, so values that differ only by float rounding are unequal.
 */
namespace PeldaRia.UI
{
    /// <summary>
    /// Structure that represents paddings relative to a frame.
    /// </summary>
    public struct Insets
    {
        /// <summary>
        /// Default insets (zero frame).
        /// </summary>
        private static readonly Insets ZeroInsets = new Insets(0f);

        /// <summary>
        /// Insets with all paddings set to zero.
        /// </summary>
        public static Insets zero
        {
            get
            {
                return ZeroInsets;
            }
        }

        public float left;
        public float top;
        public float right;
        public float bottom;

        public Insets(float value)
            : this(value, value, value, value)
        {
        }

        public Insets(float left, float top, float right, float bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        public float leftRight
        {
            get
            {
                // Example: new Insets(4f, 0f, 6f, 0f).leftRight is 10.
                return left + right;
            }
        }

        public float topBottom
        {
            get
            {
                return top + bottom;
            }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Insets))
            {
                return false;
            }

            // The type check comes first because unboxing a non-Insets object would throw; after
            // it, the typed overload and the == operator decide.
            return Equals((Insets)obj);
        }

        public bool Equals(Insets other)
        {
            return this == other;
        }

        public override int GetHashCode()
        {
            // Each field's hash is shifted by a different amount before the XOR, so equal values
            // in different fields do not simply cancel out.
            return left.GetHashCode() ^ (top.GetHashCode() << 2) ^ (right.GetHashCode() >> 2) ^ (bottom.GetHashCode() >> 1);
        }

        public static bool operator ==(Insets lhs, Insets rhs)
        {
            // All four fields must match exactly for the two values to be equal.
            return lhs.left == rhs.left &&
                   lhs.top == rhs.top &&
                   lhs.right == rhs.right &&
                   lhs.bottom == rhs.bottom;
        }

        public static bool operator !=(Insets lhs, Insets rhs)
        {
            return !(lhs == rhs);
        }
    } // struct Insets
} // namespace PeldaRia.UI
