/*
 * Repeats a download request while its result counts as transient, waiting between tries for a
 * time given by a delay function. SendRequest runs the loop. WaitForRetry asks DelayGenerator how
 * long to wait before attempt n. IsTransient decides from the status and HTTP code whether to try
 * again. The attempt counter lives on the instance and is reset at the end of each SendRequest, so
 * concurrent calls on one instance share it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using PeldaRia.Logging;

namespace Sydenor.Backend.Http.RequestManager
{
    public class DownloaderRetryPolicy
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        private static bool Debug => log.IsDebugEnabled;

        /// <summary>
        /// The delay doubles from one second: attempt 1 waits 1 s, attempt 2 waits 2 s and attempt
        /// 3 waits 4 s. Attempt 0 or below waits nothing.
        /// </summary>
        public static readonly Func<int, TimeSpan> ExpDelayGenerator = attempt => attempt < 1 ? TimeSpan.Zero : TimeSpan.FromSeconds(1 << (attempt - 1));
        /// <summary>
        /// Waits as many seconds as the attempt number, e.g. attempt 3 waits 3 s. A negative
        /// attempt waits nothing.
        /// </summary>
        public static readonly Func<int, TimeSpan> LinearDelayGenerator = attempt => attempt < 0 ? TimeSpan.Zero : TimeSpan.FromSeconds(attempt);

        public DownloaderRetryPolicy(int retryCount, Func<int, TimeSpan> delayGenerator)
        {
            // At least one retry is required, and a null delay function is also rejected.
            if (retryCount < 1)
                throw new ArgumentException($"Retry count must be bigger then zero - passe value [{retryCount}]", nameof(retryCount));

            RetryCount = retryCount;
            DelayGenerator = delayGenerator ?? throw new ArgumentNullException(nameof(delayGenerator));
        }

        private int FiredAttempts { get; set; }
        private int RetryCount { get; }
        private Func<int, TimeSpan> DelayGenerator { get; }

        // Fires the new attempt.
        public async Task<DownloaderResult> SendRequest(Func<int, CancellationToken, Task<DownloaderResult>> requestHandler, CancellationToken token)
        {
            DownloaderResult result = null;
            // Runs attempts 0 through RetryCount inclusive. For example, RetryCount 3 allows up to
            // 4 requests, with waits before attempts 1, 2 and 3 (1, 2 and 4 s with the exponential
            // generator).
            while (FiredAttempts <= RetryCount)
            {
                //if this is not the first execution, we must wait for next request
                if (FiredAttempts > 0)
                {
                    // Get the retry delay
                    try
                    {
                        await WaitForRetry(FiredAttempts, token);
                    }
                    catch (Exception ex)
                    {
                        // A cancellation or any other failure during the wait ends the loop with a
                        // Cancelled result instead of throwing.
                        log.Info(ex, $"Request cancelled when waiting for next attempt under retry policy control. Fired Attempts - [{FiredAttempts}]");
                        result = DownloaderResult.CreateCancelled();
                        break;
                    }
                }

                // Get raw request result from wrapped delegate (it can't throw exception)
                result = await requestHandler(FiredAttempts, token);

                // Is this a result we know how to retry? Return it if it is not transient.
                if (!IsTransient(result))
                {
                    if (Debug)
                        log.Debug($"Request end with result that is not transient -> skipping retry attempts. Fired Attempts - [{FiredAttempts}]");
                    break;
                }

                //now will be tryed next attempt
                log.Info($"Request end with result transient -> will retry after delay based on retry policy. Fired Attempts - [{FiredAttempts}]");
                FiredAttempts++;
            }

            if (IsTransient(result))
                log.Info($"Request failed after {FiredAttempts} attempts");

            FiredAttempts = 0;

            return result ?? DownloaderResult.CreateCancelled();
        }

        private async Task WaitForRetry(int attempt, CancellationToken token)
        {
            var delay = DelayGenerator(attempt);
            if (delay != TimeSpan.Zero)
                await Task.Delay(delay, token);
        }

        private static bool IsTransient(DownloaderResult result)
        {
            // An HttpError is transient when it has no code or one of the listed codes. A
            // NetworkIOError is always transient. Any other status is final, e.g. an HttpError
            // with 404.
            switch (result.Status)
            {
                case DownloaderResultStatus.HttpError:
                    if (!result.ErrorCode.HasValue)
                        return true;

                    switch (result.ErrorCode.Value)
                    {
                        case System.Net.HttpStatusCode.BadRequest:
                        case System.Net.HttpStatusCode.RequestTimeout:
                        case System.Net.HttpStatusCode.Conflict:
                        case System.Net.HttpStatusCode.Gone:
                        case System.Net.HttpStatusCode.InternalServerError:
                        case System.Net.HttpStatusCode.BadGateway:
                        case System.Net.HttpStatusCode.ServiceUnavailable:
                        case System.Net.HttpStatusCode.GatewayTimeout:
                            return true;
                    }
                    break;
                case DownloaderResultStatus.NetworkIOError:
                    return true;
            }

            return false;
        }
    }
}
