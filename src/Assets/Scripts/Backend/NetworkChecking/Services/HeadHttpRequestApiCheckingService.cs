/*
 * Performs one API check by sending an HTTP HEAD request through the shared HttpRequestManager on
 * the NetworkChecking queue and timing it with a Stopwatch. Every exception inside the request
 * path is turned into a result: TimeoutException becomes Timeout and anything else, cancellation
 * included, becomes Fail. A response of any status below 500 counts as Success, since the server
 * answered.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.NetworkChecking.Model;

namespace Sydenor.Backend.NetworkChecking.Services
{
    [UsedImplicitly]
    public class HeadHttpRequestApiCheckingService : IApiCheckingService
    {
        private readonly HttpRequestManager httpRequestManager;

        public HeadHttpRequestApiCheckingService()
        {
            httpRequestManager = Caliburn.Micro.IoC.Get<HttpRequestManager>();
        }

        public async Task<CheckAttemptResult> CheckAsync(Uri serviceUri, TimeSpan timeout, CancellationToken token = default)
        {
            // Timing starts before the operation is queued, so RoundtripTime includes any wait in
            // the request manager's queue.
            var sw = new Stopwatch();
            sw.Start();

            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Head, serviceUri);
                request.SetTimeout(timeout);

                // Completing at headers is enough here because a HEAD response carries no body.
                var operation = new HttpRequestOperation(request, HttpCompletionOption.ResponseHeadersRead, token);
                using var response = await httpRequestManager.AddOperation(operation, QueueId.NetworkChecking);

                sw.Stop();
                return new CheckAttemptResult
                {
                    Status = ConvertStatus(response.StatusCode),
                    RoundtripTime = sw.ElapsedMilliseconds
                };
            }
            catch (TimeoutException)
            {
                sw.Stop();
                return new CheckAttemptResult
                {
                    Status = CheckAttemptResultType.Timeout,
                    RoundtripTime = sw.ElapsedMilliseconds
                };
            }
            catch (Exception)
            {
                sw.Stop();
                return new CheckAttemptResult
                {
                    Status = CheckAttemptResultType.Fail,
                    RoundtripTime = sw.ElapsedMilliseconds
                };
            }
        }

        /// <summary>
        /// Client errors still prove the server is reachable: 404 maps to Success, while 503 maps
        /// to Fail.
        /// </summary>
        private static CheckAttemptResultType ConvertStatus(HttpStatusCode responseStatusCode)
        {
            return (int)responseStatusCode < 500
                       ? CheckAttemptResultType.Success
                       : CheckAttemptResultType.Fail;
        }
    }
}
