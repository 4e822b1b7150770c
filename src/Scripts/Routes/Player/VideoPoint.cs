using UnityEngine;

namespace PeldaRia.Video {
  /// <summary>
  /// Pairs a distance with the video time, in seconds, at which that distance is reached.
  /// </summary>
  public class VideoPoint {
    public float Distance { get; set; }
    /// <summary>
    /// Time in seconds
    /// </summary>
    public float Time { get; set; }
  }
}
