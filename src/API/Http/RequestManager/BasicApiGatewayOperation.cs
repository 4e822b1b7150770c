/*
 * Gateway call whose only result is whether it succeeded. The base validation already throws on a
 * non-success status, so the value is true whenever SendAsync completes normally.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http.RequestManager
{
    public class BasicApiGatewayOperation : BaseApiGatewayOperation<bool>
    {
        public BasicApiGatewayOperation(HttpMethod method, string endpointPath, CancellationToken cancellationToken = default, HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead) : base(method, endpointPath, cancellationToken, completionOption)
        {
        }

        protected override Task<bool> ParseResponseAsync(HttpResponseMessage response)
        {
            return Task.FromResult(response != null && response.IsSuccessStatusCode);
        }
    }
}
