using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http
{
    /** A handler which sets timeout of a request.
     */
    public class TimeoutHandler : DelegatingHandler
    {
        /// <summary>
        /// Copied into each handler when it is constructed, so a change affects only handlers
        /// created afterwards.
        /// </summary>
        public static TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

        /** Timeout used when the request itself has no timeout set. */
        public TimeSpan RequestTimeout { get; }
        
        public TimeoutHandler(HttpMessageHandler inner) :
            this(inner, DefaultTimeout)
        {
        }
        
        public TimeoutHandler(HttpMessageHandler inner, TimeSpan timeout) : base(inner)
        {
            RequestTimeout = timeout;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
                                                                     CancellationToken cancellationToken)
        {
            // The using also accepts a null source. In that case the caller's token is passed
            // through unchanged.
            using (var cts = GetCancellationTokenSource(request, cancellationToken))
            {
                try
                {
                    return await base.SendAsync(request, cts?.Token ?? cancellationToken);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    // It wasn't us who canceled token -> it's timeout
                    throw new TimeoutException();
                }
            }
        }

        /**
         * Returns CancellationTokenSource or null if no cancellation source is needed (infinite timeout).
         */
        private CancellationTokenSource GetCancellationTokenSource(HttpRequestMessage request,
                                                                   CancellationToken cancellationToken)
        {
            // A timeout set on the request overrides RequestTimeout. It must be InfiniteTimeSpan
            // or non-negative, because CancelAfter rejects other negative values.
            var timeout = request.GetTimeout() ?? RequestTimeout;

            if (timeout == System.Threading.Timeout.InfiniteTimeSpan)
            {
                // No need to create a CTS if there's no timeout
                return null;
            }
            
            // Linked, so the caller's cancellation still cancels the request alongside the timer.
            var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.CancelAfter(timeout);
            return cts;
        }
    }
}
