using System;

namespace PeldaRia.Utils {
  /// <summary>
  /// The BitConverter readers use the machine's byte order. The 12- and 24-bit readers put the low
  /// byte first explicitly. For packed bytes {0x34, 0xA2, 0x5B}, ToUInt12 at 0 gives 0x234 and
  /// ToUInt12_2 at 1 gives 0x5BA. The two values share the middle byte.
  /// </summary>
  public static class BitConvertHelper {
    /// <summary>
    /// Get least significant nibble of byte b
    /// </summary>
    /// <param name="b">original byte</param>
    /// <returns>LSN</returns>
    public static byte Lsn(byte b) => (byte)(b & 0x0F);
    public static byte Lsn(byte[] bytes, int index) => Lsn(bytes[index]);

    /// <summary>
    /// Gets most significant nibble of byte b
    /// </summary>
    /// <param name="b">original byte</param>
    /// <returns>MSN</returns>
    public static byte Msn(byte b) => (byte)((b & 0xF0) >> 4);
    public static byte Msn(byte[] bytes, int index) => Msn(bytes[index]);

    /// <summary>
    /// Converts 8-bit bytes to uint8
    /// </summary>
    public static byte ToUInt8(byte[] bytes, int index) => bytes[index];

    /// <summary>
    /// Converts 12-bit bytes to uint12
    /// </summary>
    /// <param name="bytes">The byte array.</param>
    /// <param name="index">Index to begin with.</param>
    /// <returns>An unsigned 16-bit integer</returns>
    public static ushort ToUInt12(byte[] bytes, int index) => (ushort)(bytes[index] + (Lsn(bytes[index + 1]) << 8));

    /// <summary>
    /// Converts 12-bit bytes to uint12
    /// </summary>
    /// <param name="bytes">The byte array.</param>
    /// <param name="index">Index to begin with.</param>
    /// <returns>An unsigned 16-bit integer</returns>
    public static ushort ToUInt12_2(byte[] bytes, int index) => (ushort)(Msn(bytes[index]) + (bytes[index + 1] << 4));

    /// <summary>
    /// Converts little-endian 12-bit or 16-bit bytes to an uint16.
    /// </summary>
    /// <param name="bytes">The byte array.</param>
    /// <param name="index">Index to begin with.</param>
    /// <returns>An unsigned 16-bit integer</returns>
    public static ushort ToUInt16(byte[] bytes, int index) => BitConverter.ToUInt16(bytes, index);

    /// <summary>
    /// Converts little-endian 24-bit bytes to an uint32.
    /// </summary>
    /// <param name="bytes">The byte array.</param>
    /// <param name="startIndex">Index to begin with.</param>
    /// <returns>An unsigned 24-bit integer in a 32-bit integer type</returns>
    public static uint ToUInt24(byte[] bytes, int startIndex) => (uint)(bytes[startIndex] | bytes[startIndex + 1] << 8 | bytes[startIndex + 2] << 16);

    /// <summary>
    /// Converts little-endian 32-bit bytes to an uint32.
    /// </summary>
    /// <param name="bytes">The byte array.</param>
    /// <param name="index">Index to begin with.</param>
    /// <returns>An unsigned 32-bit integer</returns>
    public static uint ToUInt32(byte[] bytes, int index) => BitConverter.ToUInt32(bytes, index);
    /// <summary>
    /// Uses the same machine byte order as ToUInt32, so the two round-trip.
    /// </summary>
    public static byte[] FromUInt32(uint value) => BitConverter.GetBytes(value);

    public static short ToInt16(byte[] bytes, int startIndex) => BitConverter.ToInt16(bytes, startIndex);

    /// <summary>
    /// Swaps the bytes.
    /// </summary>
    /// <param name="x">Source unsigned 16-bit integer.</param>
    /// <returns>A result with swapped bytes.</returns>
    public static ushort SwapBytes(ushort x) => (ushort)((x >> 8) | (x << 8));

    /// <summary>
    /// Swaps the bytes.
    /// </summary>
    /// <param name="x">Source unsigned 32-bit integer.</param>
    /// <returns>A result with swapped bytes.</returns>
    public static uint SwapBytes(uint x)
    {
      // The 16-bit halves are swapped first, then the bytes inside each half. For example,
      // 0x11223344 becomes 0x33441122 and then 0x44332211.
      x = (x >> 16) | (x << 16);
      return ((x & 0xFF00FF00) >> 8) | ((x & 0x00FF00FF) << 8);
    }
  }
}
