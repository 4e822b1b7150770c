using System;

namespace PeldaRia.Utils
{
    /// <summary>
    /// BitConverter.ToString gives uppercase pairs joined by hyphens. For example, {0x0A, 0xFF}
    /// becomes "0A-FF".
    /// </summary>
    public static class ByteArrayExtension
    {
        /// <summary>
        /// Converts a byte array to a hex string.
        /// </summary>
        /// <param name="bytes">The byte array.</param>
        /// <returns>The hex string.</returns>
        public static string ToHexString(this byte[] bytes) => BitConverter.ToString(bytes);
    }
}
