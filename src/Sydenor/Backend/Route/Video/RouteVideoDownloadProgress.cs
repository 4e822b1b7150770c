/*
 * Tracks bytes downloaded out of a total and exposes them as a fraction, e.g. 512 of 2048 gives
 * 0.25.
 */
using JetBrains.Annotations;

namespace Sydenor.Backend.Route.Video
{
  public class RouteVideoDownloadProgress
  {
    public long DownloadedBytes;
    public long TotalBytes;
    
    public double Value
    {
      get
      {
        // An unknown or zero total reports 0 instead of dividing by zero.
        if (TotalBytes <= 0)
        {
          return 0;
        }

        return (double)DownloadedBytes / TotalBytes;
      }
    }

    [NotNull]
    public static RouteVideoDownloadProgress None => new RouteVideoDownloadProgress {DownloadedBytes = 0, TotalBytes = 0};
  }
}
