/*
 * Builds a GET request to the multiplayer server path with a 15-second timeout. Its query
 * parameters carry the route or race id under the given name and the sport as text. The response
 * is typed as MultiplayerServerInfo.
 */
using System;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Event
{
    public class ApiGatewayOperationMultiplayerServer : BaseApiGatewayOperation<MultiplayerServerInfo>
    {
        private const string UriPath = "/multiplayer/server";

        /// <param name="idParamName">"routeId" or "onlineRaceId"</param>
        public ApiGatewayOperationMultiplayerServer(string idParamName, int id, SportProfile sport,
            CancellationToken cancellationToken = default) :
            base(HttpMethod.Get, UriPath, cancellationToken)
        {
            this.Timeout = TimeSpan.FromSeconds(15);

            this.AppendQueryParam(idParamName, id);
            this.AppendQueryParam("sport", sport.ConvertToString());
        }
    }
}
