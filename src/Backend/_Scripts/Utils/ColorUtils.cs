/*
 * Extension and static helpers that convert Unity colors to and from HTML hex strings and find the
 * nearest color in a palette.
 */
using System;
using AiUnity.Common.Extensions;
using UnityEngine.Assertions;
using UnityEngine;

namespace Sydenor.Utils {
  public static class ColorUtils {
    public static Color FromHex(this string hexString) {
      if (hexString.IsNullOrEmpty()) throw new ArgumentNullException(nameof(hexString), $"{nameof(hexString)} must be valid hexadecimal string");
      // A leading # is added when missing, so "FF0000" and "#FF0000" both give red; strings Unity
      // cannot parse throw ArgumentException.
      if (!hexString.StartsWith("#")) hexString = "#" + hexString;
      if (ColorUtility.TryParseHtmlString(hexString, out Color color)) return color;
      throw new ArgumentException($"{hexString} is an invalid hexadecimal string" , nameof(hexString));
    }

    public static string ToHexRGB(this Color color) {
      return ColorUtility.ToHtmlStringRGB(color);
    }

    public static string ToHexRGBA(Color color) {
      return ColorUtility.ToHtmlStringRGBA(color);
    }

    /// <summary>
    /// Returns an exact match at once; otherwise returns the index with the smallest squared RGB
    /// distance, ignoring alpha, or -1 for an empty array. For example, palette red and blue with
    /// target (0.9, 0, 0.1) gives distances 0.02 and 1.62, so the result is 0.
    /// </summary>
    public static int IndexOfClosest(Color[] colors, Color color) {
      float closestSqrdDistance = float.MaxValue;
      int   closestIndex        = -1;
      for (int i = 0; i < colors.Length; i++) {
        if (colors[i] == color) return i;
        float dr                   = colors[i].r - color.r;
        float dg                   = colors[i].g - color.g;
        float db                   = colors[i].b - color.b;
        float sqrdDistance = dr * dr + dg * dg + db * db;
        if (sqrdDistance < closestSqrdDistance) {
          closestSqrdDistance = sqrdDistance;
          closestIndex        = i;
        }
      }

      return closestIndex;
    }
  }
}
