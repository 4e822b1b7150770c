using System.Net;
using System.Net.Http;

namespace Sydenor.Backend.Http
{
    public partial class RetryHttpRequestAsyncPolicy
    {
        /// <summary>
        /// Whether the request may succeed when sent again: no response, a timeout or a server-side failure.
        /// </summary>
        private static bool IsTransient(HttpResponseMessage responseMessage)
        {
            if (responseMessage == null)
                return true;

            switch (responseMessage.StatusCode)
            {
                case HttpStatusCode.RequestTimeout:
                case HttpStatusCode.InternalServerError:
                case HttpStatusCode.BadGateway:
                case HttpStatusCode.ServiceUnavailable:
                case HttpStatusCode.GatewayTimeout:
                    return true;
            }

            return false;
        }
    }
}
