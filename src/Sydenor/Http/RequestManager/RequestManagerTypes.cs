/*
 * An in-flight request exposes its CancellationToken and whether it was cancelled, and QueueId
 * names the seven request queues, numbered 0 to 6.
 */
using System.Threading;

namespace Sydenor.Backend.Http.RequestManager
{
    public interface IRequestOperation
    {
        CancellationToken CancellationToken { get; }

        bool IsCancelled { get; }
    }

    public enum QueueId
    {
        Main = 0,
        Videos = 1,
        Jerseys = 2,
        Models = 3,
        Panoramas = 4,
        ServiceRequests = 5,
        NetworkChecking = 6
    }
}
