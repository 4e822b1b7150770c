/*
 * Both the route lookup and the online-race lookup build the same gateway operation and differ
 * only in the name of the id parameter. They share Download, which sends the operation on the
 * service request queue.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using PeldaRia.Logging;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Event
{
    /// <summary>
    /// Asks the API gateway which multiplayer server hosts a route or an online race. Gives null when it fails.
    /// </summary>
    public static class MultiplayerServerInfoDownloader
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        public static Task<MultiplayerServerInfo> GetRoute(SportProfile sport, int routeId, CancellationToken token)
        {
            return Download(new ApiGatewayOperationMultiplayerServer("routeId", routeId, sport, token));
        }

        public static Task<MultiplayerServerInfo> GetOnlineRace(SportProfile sport, int onlineRaceId, CancellationToken token)
        {
            return Download(new ApiGatewayOperationMultiplayerServer("onlineRaceId", onlineRaceId, sport, token));
        }

        private static async Task<MultiplayerServerInfo> Download(ApiGatewayOperationMultiplayerServer operation)
        {
            try
            {
                var info = await operation.SendAsync(IoC.Get<HttpRequestManager>(), QueueId.ServiceRequests);
                // A reply that is null or lacks a connection string counts as no server and yields
                // null, the same as a failure.
                return string.IsNullOrEmpty(info?.ConnectionString) ? null : info;
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // Cancellation is excluded by the filter, so it propagates to the caller. Every
                // other exception is logged with the request id and yields null.
                log.Error(ex, $"Downloading multiplayer server info failed: {operation.GetRequestId()}");
                return null;
            }
        }
    }
}
