/*
 * Download lifecycle of a route video; Pausing and Cancelling sit between Running and Paused or
 * Cancelled, and Done is 7.
 */
namespace Sydenor.Backend.Route.Video
{
    public enum RouteVideoDownloadStatus
    {
        None = 0,
        Running = 1,
        Pausing = 2,
        Paused = 3,
        Cancelling = 4,
        Cancelled = 5,
        Failed = 6,
        Done = 7
    }
}
