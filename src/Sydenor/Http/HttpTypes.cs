/*
 * HTTP helpers: the outcome of a download, a factory for HttpClient instances that takes an
 * optional extra DelegatingHandler, and a retry policy for sending requests.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http
{
    public enum DownloaderResultStatus
    {
        Downloaded = 0,
        NotModified = 1,
        Cancelled = 2,
        HttpError = 3,
        NetworkIOError = 4,
        IOError = 5
    }

    public interface IHttpClientFactory
    {
        HttpClient Create(DelegatingHandler extraHandler = null);

        HttpClient CreateWithUA(DelegatingHandler extraHandler = null);
    }

    public interface IRetryHttpRequestAsyncPolicy
    {
        /// <summary>
        /// Takes a function of a CancellationToken rather than a started task, so the policy can
        /// call it once per attempt; because an HttpRequestMessage cannot be sent twice, the
        /// function must build a new request on every call.
        /// </summary>
        Task<HttpResponseMessage> SendRequest(Func<CancellationToken, Task<HttpResponseMessage>> operation, CancellationToken token);
    }
}
