/*
 * Builds HttpClient instances whose handler chain is the optional extra handler, then a
 * TimeoutHandler, then an HttpClientHandler. That last handler uses default credentials and the
 * system default proxy. The client's own timeout is infinite, so each request's time limit comes
 * from TimeoutHandler alone.
 */
using System.Net;
using System.Net.Http;

namespace Sydenor.Backend.Http
{
    public class HttpClientFactory : IHttpClientFactory
    {
        public HttpClient Create(DelegatingHandler extraHandler = null)
        {
            var timeoutHandler = new TimeoutHandler(new HttpClientHandler
            {
                UseDefaultCredentials = true,
                Proxy = WebRequest.DefaultWebProxy
            });
            
            DelegatingHandler handler;
            if (extraHandler != null)
            {
                // The extra handler becomes the outer handler and forwards to the timeout handler.
                extraHandler.InnerHandler = timeoutHandler;
                handler = extraHandler;
            }
            else
            {
                handler = timeoutHandler;
            }
            
            return new HttpClient(handler)
            {
                Timeout = System.Threading.Timeout.InfiniteTimeSpan
            };
        }

        public HttpClient CreateWithUA(DelegatingHandler extraHandler = null)
        {
            var client = Create(extraHandler);
            // TryParseAdd leaves the header unset instead of throwing if the user agent string
            // cannot be parsed.
            client.DefaultRequestHeaders.UserAgent.TryParseAdd(UserAgentProvider.UserAgent);
            return client;
        }
    }
}
