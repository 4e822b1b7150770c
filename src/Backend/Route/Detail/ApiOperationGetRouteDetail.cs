/*
 * Requests the detail of one route from the "/route/detail" endpoint, with version 2 and the route
 * id as parameters. The JSON object in the response is turned into RouteDetailData by
 * RouteDataFactory.ParseDetail. The ApiManager may be passed in or left null for the base class.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Route.Detail
{
    public class ApiOperationGetRouteDetail : ApiOperation<RouteDetailData>
    {
        private readonly int routeId;
        
        public ApiOperationGetRouteDetail(int routeId, ApiManager apiManager = null) : base(apiManager)
        {
            this.routeId = routeId;
        }
        
        protected override string Uri => "/route/detail";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["v"] = "2";

            p["routeid"] = routeId.ToString();
        }

        protected override RouteDetailData ParseResultObject(IDictionary<string, object> json)
        {
            return RouteDataFactory.ParseDetail(json);
        }
    }
}
