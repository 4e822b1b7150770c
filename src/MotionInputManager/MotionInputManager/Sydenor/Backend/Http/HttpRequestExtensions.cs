/*
 * Extension methods that store a per-request timeout in the request's Properties under a fixed
 * key, and set or clear the bearer Authorization header.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Sydenor.Backend.Http
{
    public static class HttpRequestExtensions
    {
        private const string TimeoutPropertyKey = "RequestTimeout";

        public static void SetTimeout(this HttpRequestMessage thiz, TimeSpan? timeout)
        {
            if (thiz == null)
                throw new ArgumentNullException(nameof(thiz));
            // TimeoutHandler reads this back. Storing null makes it use its own default, and
            // Timeout.InfiniteTimeSpan turns the limit off.
            thiz.Properties[TimeoutPropertyKey] = timeout;
        }
        
        public static TimeSpan? GetTimeout(this HttpRequestMessage thiz)
        {
            if (thiz == null)
                throw new ArgumentNullException(nameof(thiz));
            thiz.Properties.TryGetValue(TimeoutPropertyKey, out var timeout);
            // Returns null when no timeout was stored or the stored value is not a TimeSpan.
            return timeout as TimeSpan?;
        }
        
        /**
         * Sets jwt token to the message's authorization header.
         * If the token is either null or empty, the authorization header is removed if present.
         */
        public static void SetJwtToken(this HttpRequestMessage request, string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                request.Headers.Authorization = null;
                return;
            }
            // The header is sent as "Bearer" followed by the token.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }
    }
}
