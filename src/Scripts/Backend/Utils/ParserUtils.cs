/*
 * Parses floats and doubles with the invariant culture after turning every comma into a dot. So
 * "1,5" and "1.5" both give 1.5, but "1,000.5" becomes "1.000.5" and does not parse.
 */
using System.Globalization;

namespace PeldaRia.Backend.Utils {
  public static class ParserUtils {
    public static float ParseFloat(string s) {
      // The Replace call needs s to be non-null.
      s = s.Replace(',','.');
      return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    public static bool TryParseFloat(string s, out float result) {
      s = s.Replace(',', '.');
      return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
    }

    public static double ParseDouble(string s) {
      s = s.Replace(',', '.');
      return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    public static bool TryParseDouble(string s, out double result) {
      s = s.Replace(',', '.');
      return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
    }
  }
}
