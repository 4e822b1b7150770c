/*
 * Sends an HTTP request again while its response is judged transient, up to a fixed total number
 * of attempts, waiting between attempts. The wait time comes from a function of the attempt
 * number. Builder sets the count and the delay style, and Build validates them.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using PeldaRia.Logging;

namespace Sydenor.Backend.Http
{
    public partial class RetryHttpRequestAsyncPolicy : IRetryHttpRequestAsyncPolicy
    {
        private static readonly NLogger Log = SydenorLogger.GetLogger();
        
        private static bool Debug => Log.IsDebugEnabled;
        
        private readonly int retryCount;
        private readonly Func<int, TimeSpan> delayGenerator;

        public class Builder
        {
            /// <summary>
            /// Defaults give a single attempt with no retry and no delay.
            /// </summary>
            private int retryCount = 1;
            private Func<int, TimeSpan> delayGenerator =
                i => TimeSpan.FromSeconds(0);

            public Builder WithLinearDelay(int retryCount, int delayInSeconds)
            {
                this.retryCount = retryCount;
                // Every wait is the same, for example 5 seconds after each failed attempt.
                this.delayGenerator = i => TimeSpan.FromSeconds(delayInSeconds);
                return this;
            }
            
            public Builder WithExponentialDelay(int retryCount, int delayInSeconds)
            {
                this.retryCount = retryCount;
                // The wait is delayInSeconds raised to the number of the attempt just made: with
                // 2, waits are 2 s, 4 s, 8 s. With 1 every wait is 1 s, and with 0 no wait
                // happens.
                this.delayGenerator = retryAttempt =>
                    TimeSpan.FromSeconds(Math.Pow(delayInSeconds, retryAttempt));
                return this;
            }

            public Builder WithCustomDelayGenerator(int retryCount, Func<int, TimeSpan> getDelay)
            {
                this.retryCount = retryCount;
                this.delayGenerator = getDelay ?? throw new ArgumentNullException(nameof(getDelay));
                return this;
            }

            public RetryHttpRequestAsyncPolicy Build()
            {
                return new RetryHttpRequestAsyncPolicy(retryCount, delayGenerator);
            }
        }

        private RetryHttpRequestAsyncPolicy(int retryCount, Func<int, TimeSpan> getDelay)
        {
            // retryCount counts all attempts including the first, so it must be at least 1.
            if (retryCount <= 0)
                throw new ArgumentException("The retryCount must be greater than 0.");
            
            this.retryCount = retryCount;
            this.delayGenerator = getDelay ?? throw new ArgumentNullException(nameof(getDelay));
        }


        /// <summary>
        /// The operation is invoked once per attempt with the same token, so it must be able to
        /// send anew each time. A non-transient response returns right away. A transient response
        /// on the last attempt is returned to the caller undisposed.
        /// </summary>
        public async Task<HttpResponseMessage> SendRequest(
            Func<CancellationToken, Task<HttpResponseMessage>> operation, CancellationToken token)
        {
            var attempts = 0;
            HttpResponseMessage responseMessage;
            do
            {
                try
                {
                    // Counted before the call, so the log shows attempts including the one that
                    // threw.
                    attempts++;
                    responseMessage = await operation(token);
                }
                catch (TaskCanceledException)
                {
                    // For timeouts propagate exception with proper logging in NLogger already established
                    Log.Info($"Request cancelled by token. Fired Attempts - [{attempts}]");
                    throw;
                }
                catch (Exception e)
                {
                    // For unexpected exceptions propagate exception without retry attempt
                    Log.Info(e, $"Request cancelled when unexpected exception occured. Fired Attempts - [{attempts}]");
                    throw;
                }

                if (!IsTransient(responseMessage))
                {
                    if (Debug)
                        Log.Debug($"Request end with result that is not transient -> skipping retry attempts. Fired Attempts - [{attempts}]");
                    break;
                }
                // For example, with retryCount 3 there are at most three sends and two waits.
                if (attempts == retryCount)
                    break;

                try
                {
                    // Earlier transient responses are disposed, since only the final one is
                    // returned.
                    responseMessage?.Dispose();
                    await WaitForRetry(attempts, token);
                }
                catch (TaskCanceledException)
                {
                    // For timeouts propagate exception with proper logging in NLogger already established
                    Log.Info($"Request cancelled by token. Fired Attempts - [{attempts}]");
                    throw;
                }
            } while (true);

            return responseMessage;
        }

        private async Task WaitForRetry(int attempt, CancellationToken token)
        {
            // The delay function gets the 1-based number of the attempt just made. A zero delay
            // skips Task.Delay.
            var delay = delayGenerator.Invoke(attempt);
            if (delay != TimeSpan.Zero)
                await Task.Delay(delay, token);
        }
    }
}
