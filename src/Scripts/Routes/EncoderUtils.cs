using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace PeldaRia.Utils
{
    public static class EncoderUtils
    {
        /// <summary>
        /// Decompressed a base64Zlib string and returns it as an ASCII encoded string
        /// </summary>
        /// <param name="text">Base64Zlib string</param>
        /// <returns>ASCII encoded string</returns>
        public static string FromBase64ZlibCompressedString(string text)
        {
            // The input is base64 text of a zlib stream. Decoding happens on the fly while the
            // inflater reads.
            if (text == null) return null;

            using (var inputStream = new StringReaderStream(text, Encoding.ASCII))
            using (var base64Stream = new CryptoStream(inputStream, new FromBase64Transform(), CryptoStreamMode.Read))
            {
                //Skip Zlib header: https://tools.ietf.org/html/rfc1950#page-4
                base64Stream.ReadByte();
                base64Stream.ReadByte();
                // With leaveOpen true, base64Stream is disposed by its own using block, not by the
                // DeflateStream.
                using (var gzipStream = new DeflateStream(base64Stream, CompressionMode.Decompress, true))
                using (var destReader = new StreamReader(gzipStream, Encoding.ASCII))
                {
                    // The inflated bytes are decoded as ASCII, so any byte above 0x7F becomes '?'.
                    return destReader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Converts base64 string to byte array
        /// </summary>
        /// <param name="text">Base64 string</param>
        /// <returns>Bytes array</returns>
        public static byte[] FromBase64String(string text)
        {
            if (text == null) return null;
            return Convert.FromBase64String(text);
        }

        /// <summary>
        /// Converts byte array to base64 string
        /// </summary>
        /// <param name="bytes">Bytes array</param>
        /// <returns>Base64 string</returns>
        public static string ToBase64String(byte[] bytes)
        {
            if (bytes == null) return null;
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Creates base64 string of gzipped data written with writeAction callback
        /// </summary>
        /// <param name="writeAction">Action you fill with gzip-stream actions</param>
        /// <returns>gzipped stream contents converted to base64 string</returns>
        public static string ToBase64GzipString(Action<GZipStream> writeAction)
        {
            // The order matters. The gzip stream must be disposed first so its footer reaches the
            // base64 transform. FlushFinalBlock must then run so the last partial base64 group and
            // its padding reach source before it is read.
            using (var source = new MemoryStream())
            using (var dest = new CryptoStream(source, new ToBase64Transform(), CryptoStreamMode.Write))
            {
                // leaveOpen keeps dest usable after the gzip stream closes, so FlushFinalBlock can
                // still be called.
                using (var destGzip = new GZipStream(dest, CompressionMode.Compress, true))
                {
                    writeAction(destGzip);
                }
                dest.FlushFinalBlock();
                // Base64 output is pure ASCII, so ASCII decoding reproduces it exactly.
                // MemoryStreamToString rewinds source first.
                return MemoryStreamToString(source, Encoding.ASCII);
            }
        }

        /// <summary>
        /// Decompressed an base64Gzip string and returns it as a string
        /// </summary>
        /// <param name="text">Base64Gzip string</param>
        /// <returns>Decompressed string</returns>
        public static string FromBase64GzipString(string text) =>
            UncompressGzipToString(FromBase64String(text));

        /// <summary>
        /// Creates bytes array of gzipped data written with writeAction callback
        /// </summary>
        /// <param name="writeAction">Action you fill with gzip-stream actions</param>
        /// <returns>gzipped stream contents</returns>
        public static byte[] ToGzipBytes(Action<GZipStream> writeAction)
        {
            using (var source = new MemoryStream())
            {
                // leaveOpen keeps source readable. The gzip stream is disposed before reading so
                // its footer is written.
                using (var dest = new GZipStream(source, CompressionMode.Compress, true))
                {
                    writeAction(dest);
                }
                return MemoryStreamToByteArray(source);
            }
        }

        /// <summary>
        /// Creates base64Gzip string from a string
        /// </summary>
        /// <param name="encoding">Use default UTF8 encoding if null</param>
        /// <returns>gzipped base64 string</returns>
        public static string ToBase64GzipString(string str, Encoding encoding = null)
        {
            if (str == null) return null;
            // A null encoding uses StreamWriter's default, which is UTF-8 without a byte order
            // mark.
            return ToBase64GzipString(s => WriteStringToStream(str, s, encoding));
        }

        /// <summary>
        /// Creates a gzipped bytes array from a string
        /// </summary>
        /// <param name="encoding">Use default UTF8 encoding if null</param>
        public static byte[] ToGzipBytes(string str, Encoding encoding = null)
        {
            if (str == null) return null;
            return ToGzipBytes(s => WriteStringToStream(str, s, encoding));
        }

        public static void WriteStringToStream(string str, Stream stream, Encoding encoding = null)
        {
            // Disposing the writer flushes it and also closes the stream that was passed in.
            using (var writer = encoding == null ? new StreamWriter(stream) : new StreamWriter(stream, encoding))
            {
                writer.Write(str);
            }
        }

        /// <summary>
        /// Uncompresses gzip byte array into stream
        /// </summary>
        /// <param name="bytes">Gzip-compressed data</param>
        /// <param name="stream">Output stream</param>
        public static void UncompressGzipToStream(byte[] bytes, Stream stream)
        {
            if (bytes == null) return;
            using (var source = new MemoryStream(bytes))
            using (var sourceGzip = new GZipStream(source, CompressionMode.Decompress))
            {
                // Output is written at the target stream's current position, and the stream is
                // left at its end. Callers must rewind it before reading.
                sourceGzip.CopyTo(stream);
            }
        }

        /// <summary>
        /// Uncompresses gzip byte array into string
        /// </summary>
        /// <param name="bytes">Gzip-compressed data</param>
        /// <returns>Uncompressed string</returns>
        public static string UncompressGzipToString(byte[] bytes)
        {
            if (bytes == null) return null;
            using (var destStream = new MemoryStream())
            {
                UncompressGzipToStream(bytes, destStream);
                // The rewind inside MemoryStreamToString lets the text be read from the start.
                // With no encoding given, StreamReader detects a byte order mark and otherwise
                // uses UTF-8.
                return MemoryStreamToString(destStream);
            }
        }

        /// <summary>
        /// Converts stream to string
        /// </summary>
        /// <param name="stream">Stream to convert</param>
        /// <param name="encoding">Destination encoding. Use default UTF8 encoding if null.</param>
        /// <returns>string</returns>
        public static string StreamToString(Stream stream, Encoding encoding = null)
        {
            if (stream == null) return null;
            // Disposing the reader also closes the passed stream, so it cannot be used afterwards.
            using (var reader = encoding == null ? new StreamReader(stream) : new StreamReader(stream, encoding))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Converts MemoryStream to string
        /// </summary>
        /// <param name="stream">Stream to convert</param>
        /// <param name="encoding">Destination encoding. Use default UTF8 encoding if null.</param>
        /// <returns>string</returns>
        public static string MemoryStreamToString(MemoryStream stream, Encoding encoding = null)
        {
            if (stream == null) return null;
            // Rewinding to 0 lets content that was just written be read whole.
            stream.Position = 0;
            return StreamToString(stream, encoding);
        }

        /// <summary>
        /// Converts MemoryStream to bytes array
        /// </summary>
        /// <param name="stream">Stream to convert</param>
        /// <returns>Bytes array</returns>
        public static byte[] MemoryStreamToByteArray(MemoryStream stream)
        {
            if (stream == null) return null;
            stream.Position = 0;
            using (var reader = new BinaryReader(stream))
            {
                // The length is cast to int, so this is limited to streams under 2 GB. Disposing
                // the reader closes the MemoryStream.
                return reader.ReadBytes((int)stream.Length);
            }
        }
    }
}
