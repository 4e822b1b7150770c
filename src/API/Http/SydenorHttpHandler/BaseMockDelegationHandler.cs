/*
 * Lets subclasses answer chosen HTTP requests with canned data in debug builds instead of sending
 * them on. When PeldaRia.BuildConfig.IsDebug is set and IsMockedRequest accepts the request,
 * SendAsync builds a response from GetMockedResponseData and GetResponseMediaType. The status is
 * OK and the encoding is UTF-8 unless a subclass overrides them. Every other request goes to the
 * inner handler.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http.SydenorHttpHandler
{
    public abstract class BaseMockDelegationHandler : DelegatingHandler
    {
        protected abstract bool IsMockedRequest(HttpRequestMessage request);
        protected abstract string GetMockedResponseData(HttpRequestMessage request);
        protected abstract string GetResponseMediaType(HttpRequestMessage request);

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (PeldaRia.BuildConfig.IsDebug && IsMockedRequest(request))
            {
                var data = GetMockedResponseData(request);
                // The inner handler is never called for a mocked request.
                return Task.FromResult(new HttpResponseMessage(GetResponseHttpStatus(request))
                {
                    Content = new StringContent(data, GetResponseEncoding(request), GetResponseMediaType(request))
                });
            }

            return base.SendAsync(request, cancellationToken);
        }

        protected virtual HttpStatusCode GetResponseHttpStatus(HttpRequestMessage request)
        {
            return HttpStatusCode.OK;
        }

        protected virtual Encoding GetResponseEncoding(HttpRequestMessage request)
        {
            return Encoding.UTF8;
        }
    }
}
