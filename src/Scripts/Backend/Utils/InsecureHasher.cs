using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using PeldaRia.Utils;

namespace PeldaRia.Backend.Utils
{
    /// <summary>
    /// Hashes string and data with MD5.
    /// </summary>
    public static class InsecureHasher
    {
        /// <summary>
        /// Hashes data into MD5 hash.
        /// </summary>
        /// <param name="input">Input bytes.</param>
        /// <returns>MD5 hash bytes.</returns>
        public static byte[] Hash(byte[] input)
        {
            // Null or empty input is returned unchanged. An empty array gives an empty array, not
            // the 16-byte digest of no data.
            if (input == null || input.Length == 0) return input;
            // Each call creates its own MD5 instance, so no hashing state is shared between calls.
            var md5 = CreateAlgorithm();
            var orig = md5.ComputeHash(input);
            return orig;
        }

        /// <summary>
        /// Hashes stream into MD5 hash hex string.
        /// </summary>
        /// <param name="stream">Stream for input.</param>
        /// <returns>MD5 hash hex string.</returns>
        public static string Hash(Stream stream)
        {
            // A null stream gives null. The stream is read from its current position to its end.
            if (stream == null) return null;
            var md5 = CreateAlgorithm();
            var orig = md5.ComputeHash(stream);
            var result = StringUtils.BytesToString(orig);
            return result;
        }

        /// <summary>
        /// Hashes string into MD5 hash hex string.
        /// Accepts string, hashes its bytes with given encoding.
        /// </summary>
        /// <param name="input">String for input.</param>
        /// <param name="encoding">Data encoding.</param>
        /// <returns>MD5 hash hex string.</returns>
        public static string Hash(string input, Encoding encoding)
        {
            // An empty string also gives null, not the digest of zero bytes.
            if (string.IsNullOrEmpty(input)) return null;
            // The bytes hashed depend on the encoding, so the Unicode and UTF8 overloads give
            // different hashes for the same text.
            return Hash(new StringReaderStream(input, encoding));
        }

        /// <summary>
        /// Hashes string into MD5 hash hex string.
        /// Accepts string, hashes its bytes with default encoding (Encoding.Unicode).
        /// </summary>
        /// <param name="input">String for input.</param>
        /// <returns>MD5 hash hex string.</returns>
        public static string Hash(string input) => Hash(input, Encoding.Unicode);

        /// <summary>
        /// Hashes string into MD5 hash hex string.
        /// Accepts string, hashes its bytes with UTF8 encoding.
        /// </summary>
        /// <param name="input">String for input.</param>
        /// <returns>MD5 hash hex string.</returns>
        public static string HashUtf8(string input) => Hash(input, Encoding.UTF8);

        /// <summary>
        /// Checks if MD5 hash hex string matches passed data.
        /// Accepts string, hashes its bytes with given encoding.
        /// </summary>
        /// <param name="input">String for input.</param>
        /// <param name="hash">MD5 hash hex string to compare to.</param>
        /// <param name="encoding">Data encoding.</param>
        public static bool CheckHash(string input, string hash, Encoding encoding)
        {
            string orig = Hash(input, encoding);
            // Null or empty input hashes to null, so it matches only a null hash and never a hex
            // string.
            if (orig == null) return hash == null;
            // The comparison is ordinal and ignores case, so upper- and lowercase hex both match.
            return orig.Equals(hash, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks if MD5 hash hex string matches passed data.
        /// Accepts string, hashes its bytes with default encoding (Encoding.Unicode).
        /// </summary>
        /// <param name="input">String for input.</param>
        /// <param name="hash">MD5 hash hex string to compare to.</param>
        public static bool CheckHash(string input, string hash) => CheckHash(input, hash, Encoding.Unicode);

        /// <summary>
        /// Checks if MD5 hash hex string matches passed data.
        /// Accepts string, hashes its bytes with UTF8 encoding.
        /// </summary>
        /// <param name="input">String for input.</param>
        /// <param name="hash">MD5 hash hex string to compare to.</param>
        public static bool CheckHashUtf8(string input, string hash) => CheckHash(input, hash, Encoding.UTF8);

        static HashAlgorithm CreateAlgorithm()
        {
            var md5 = MD5.Create();
            md5.Initialize();
            return md5;
        }
    }
}
