/*
 * Computes MD5 hashes, either plain in Md5Simple or prefixed with an 8-byte salt shared by every
 * salted hash. CreateAlgorithm returns an MD5 instance that has already absorbed that salt, so
 * byte, stream and string inputs all hash as salt followed by data. The string overloads differ
 * only in text encoding, and CheckHash compares a fresh hash ignoring case.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using PeldaRia.Utils;

namespace Sydenor.Backend.Utils
{
    public static class SimpleHasher
    {
        public const int HashStringLength = 32;
        
        /// <summary>
        /// Derived once on first use and then reused for every salted hash.
        /// </summary>
        private static readonly Lazy<byte[]> salt = new Lazy<byte[]>(GenGibberish);

        public static string Md5Simple(string input, Encoding encoding)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] bytes = encoding.GetBytes(input);
                return PeldaRia.Utils.ByteArrayExtension.ToHexString(md5.ComputeHash(bytes)).Replace("-", string.Empty).ToLower();
            }
        }

        public static byte[] Hash(byte[] input)
        {
            // Null or empty input is returned unchanged instead of being hashed.
            if (input == null || input.Length == 0) return input;

            HashAlgorithm algo = CreateAlgorithm();

            algo.TransformBlock(input, 0, input.Length, null, 0);
            // The empty final block completes the digest, so Hash holds MD5 of salt plus input,
            // returned as raw bytes unlike the string overloads.
            algo.TransformFinalBlock(Array.Empty<byte>(), 0, 0);

            return algo.Hash;
        }

        public static string Hash(Stream stream)
        {
            if (stream == null) return null;

            HashAlgorithm algo = CreateAlgorithm();

            return algo.ComputeHash(stream).BytesToString();
        }

        public static string Hash(string input, Encoding encoding)
        {
            if (string.IsNullOrEmpty(input)) return null;

            return Hash(new StringReaderStream(input, encoding));
        }

        public static string Hash(string input)
        {
            return Hash(input, Encoding.Unicode);
        }

        public static string HashUtf8(string input)
        {
            return Hash(input, Encoding.UTF8);
        }

        public static bool CheckHash(string input, string hash, Encoding encoding)
        {
            string newHash = Hash(input, encoding);
            // For null or empty input no hash is made, so the check passes only if the expected
            // hash is also null.
            return newHash != null ? newHash.Equals(hash, StringComparison.OrdinalIgnoreCase) : hash == null;
        }

        public static bool CheckHash(string input, string hash)
        {
            return CheckHash(input, hash, Encoding.Unicode);
        }

        public static bool CheckHashUtf8(string input, string hash)
        {
            return CheckHash(input, hash, Encoding.UTF8);
        }

        private static HashAlgorithm CreateAlgorithm()
        {
            var res = MD5.Create();
            res.Initialize();

            byte[] bytes = salt.Value;
            res.TransformBlock(bytes, 0, bytes.Length, null, 0);

            return res;
        }

        private static byte[] GenGibberish()
        {
            var salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            // The password, the salt and the 100 iterations are all fixed, so the derived 8 bytes
            // are the same on every run and stored hashes stay comparable.
            using (var pwdgen = new Rfc2898DeriveBytes(new string('*', 4) + "hesh" + new string('*', 3), salt, 100))
            {
                return pwdgen.GetBytes(8);
            }
        }
    }
}
