/*
 * Asks the API gateway how many riders are on a route: a GET to the riders count path with the
 * route id as a query parameter and a 15 second timeout, and the body is read into
 * RidersCountResponseData.
 */
using System;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Route
{

    public class ApiGatewayOperationRidersCount : BaseApiGatewayOperation<RidersCountResponseData>
    {
        private const string UriPath = "/multiplayer/riders/count";

        public ApiGatewayOperationRidersCount(int routeId, CancellationToken cancellationToken = default,
            HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead) :
            base(HttpMethod.Get, UriPath, cancellationToken, completionOption)
        {
            this.Timeout = TimeSpan.FromSeconds(15);

            this.AppendQueryParam("routeId", routeId);
        }
    }
}
