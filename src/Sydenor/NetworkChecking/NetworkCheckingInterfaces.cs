/*
 * A service that checks one URI within a timeout, with an optional cancellation token that
 * defaults to none, and a manager that exposes CurrentStatus and refreshes through
 * IRefreshable.RefreshAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.NetworkChecking.Model;
using Sydenor.Backend.Refreshing;

namespace Sydenor.Backend.NetworkChecking
{
    public interface IApiCheckingService
    {
        Task<CheckAttemptResult> CheckAsync(Uri serviceUri, TimeSpan timeout, CancellationToken token = default(CancellationToken));
    }

    public interface INetworkCheckingManager : IRefreshable
    {
        NetworkCheckingStatus CurrentStatus { get; }
    }
}
