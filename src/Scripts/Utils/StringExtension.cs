/*
 * Lets string.IsNullOrEmpty be called as an extension method.
 */
namespace PeldaRia.Utils.Extensions
{
    public static class StringExtension
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
