using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace PeldaRia.Utils
{
  public static class StringUtils
  {
    const string RandomChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

    static readonly Random random = new Random();

    /// <summary>
    /// Beginning of the string, at most <paramref name="maxLength"/> characters long.
    /// </summary>
    public static string SubstringMax(this string str, int maxLength)
    {
      if (str == null || str.Length <= maxLength)
        return str;

      return str.Substring(0, maxLength);
    }

    /// <summary>
    /// Path with the platform's directory separator only.
    /// </summary>
    public static string ReplaceDirSeparator(string path)
    {
      return path?.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
    }

    /// <summary>
    /// Lower-case hex string of the bytes (e.g. of a hash).
    /// </summary>
    public static string BytesToString(this byte[] bytes)
    {
      if (bytes == null)
        return null;

      var sb = new StringBuilder(bytes.Length * 2);
      foreach (byte b in bytes)
        sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
      return sb.ToString();
    }

    public static string EmptyToNull(string str)
    {
      return string.IsNullOrEmpty(str) ? null : str;
    }

    /// <summary>
    /// Random string of letters and digits.
    /// </summary>
    public static string RandomString(int length)
    {
      var chars = new char[length];
      lock (random)
      {
        for (int i = 0; i < length; i++)
          chars[i] = RandomChars[random.Next(RandomChars.Length)];
      }
      return new string(chars);
    }

    /// <summary>
    /// Value as text in the invariant culture, formatted by <paramref name="format"/> when it is formattable;
    /// empty for null.
    /// </summary>
    public static string ToString(object value, string format)
    {
      if (value == null)
        return string.Empty;

      if (value is IFormattable formattable)
        return formattable.ToString(format, CultureInfo.InvariantCulture);

      return value.ToString();
    }
  }
}
