/*
 * Extension wrapper that reports whether a double is NaN.
 */
namespace PeldaRia.Extensions
{
    public static class DoubleExtension
    {
        public static bool IsNotANumber(this double value)
        {
            return double.IsNaN(value);
        }
    }
}
