/*
 * Encrypts and decrypts bytes and strings with one lazily created DES instance in CBC mode. Its
 * key is derived from a fixed password and salt, so data encrypted in one run can be decrypted in
 * another. Strings are encoded to bytes, encrypted and returned as Base64, and decryption reverses
 * this and must use the same encoding. Null or empty input is returned unchanged.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Sydenor.Backend.Utils {
    public static class SimpleCryptor {
        /// <summary>
        /// Lazy builds the algorithm only on first use, and only once even when first calls arrive
        /// concurrently.
        /// </summary>
        private static readonly Lazy<SymmetricAlgorithm> algorithm = new Lazy<SymmetricAlgorithm>(CreateAlgorithm);

        #region Encryption

        public static byte[] Encrypt(byte[] input) {
            if (input == null || input.Length == 0) {
                return input;
            }

            // A new encryptor per call keeps calls independent. With the default PKCS7 padding, 5
            // input bytes produce 8 output bytes and 8 input bytes produce 16.
            return algorithm.Value.CreateEncryptor().TransformFinalBlock(input, 0, input.Length);
        }
        public static byte[] Decrypt(byte[] input) {
            if (input == null || input.Length == 0) {
                return input;
            }

            // Input that is not a whole sequence of encrypted blocks, or that has bad padding,
            // makes TransformFinalBlock throw CryptographicException.
            return algorithm.Value.CreateDecryptor().TransformFinalBlock(input, 0, input.Length);
        }

        public static string Encrypt(string input, Encoding encoding) {
            if (string.IsNullOrEmpty(input)) {
                return input;
            }

            return Convert.ToBase64String(Encrypt(encoding.GetBytes(input)));
        }
        /// <summary>
        /// Encoding.Unicode is UTF-16 little-endian, which uses two bytes per basic character.
        /// </summary>
        public static string Encrypt(string input) => Encrypt(input, Encoding.Unicode);
        /// <summary>
        /// ASCII encoding replaces non-ASCII characters with '?', so those characters do not
        /// survive a round trip.
        /// </summary>
        public static string EncryptAscii(string input) => Encrypt(input, Encoding.ASCII);

        public static string Decrypt(string input, Encoding encoding) {
            if (string.IsNullOrEmpty(input)) {
                return input;
            }

            // Throws FormatException when the input is not valid Base64.
            byte[] data = Convert.FromBase64String(input);
            data = Decrypt(data);
            return encoding.GetString(data);
        }
        public static string Decrypt(string input) => Decrypt(input, Encoding.Unicode);
        public static string DecryptAscii(string input) => Decrypt(input, Encoding.ASCII);

        static SymmetricAlgorithm CreateAlgorithm() {
            SymmetricAlgorithm symmetricAlgorithm = DES.Create();
            symmetricAlgorithm.Mode = CipherMode.CBC;
            symmetricAlgorithm.Key = GenGibberish();
            symmetricAlgorithm.IV = new byte[8];
            return symmetricAlgorithm;
        }

        /// <summary>
        /// Derives the 8-byte DES key with PBKDF2 at 100 iterations, and the same inputs always
        /// produce the same key.
        /// </summary>
        static byte[] GenGibberish() {
            byte[] salt = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }; // SALT_PLACEHOLDER
            using (Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes("PASSWORD_PLACEHOLDER", salt, 100)) {
                return pdb.GetBytes(8);
            }
        }
        #endregion
    }
}
