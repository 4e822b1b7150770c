/*
 * Fetches per-split result lists for one route from "/route/splitresults". The formula versions
 * are sent as the JSON-style array text "[3]". This operation expects a JSON array in the
 * response, which RouteDataFactory.ParseSplitResults turns into the result list.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Route.Detail
{
    public class ApiOperationGetRouteSplitResults : ApiOperation<IReadOnlyList<RouteSplitResultData>>
    {
        private readonly int routeId;

        public ApiOperationGetRouteSplitResults(int routeId) : base(null)
        {
            this.routeId = routeId;
        }

        protected override string Uri => "/route/splitresults";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["routeid"] = routeId.ToString();
            p["formulaversions"] = "[3]";
        }

        protected override IReadOnlyList<RouteSplitResultData> ParseResultArray(IList<object> json)
        {
            return RouteDataFactory.ParseSplitResults(json);
        }
    }
}
