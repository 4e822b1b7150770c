/*
 * Requests the rider count for a route from the multiplayer endpoint and parses the raw result as
 * an integer.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Route
{
    public class ApiOperationRidersCount : ApiOperation<int>
    {
        private readonly int routeId;

        protected override string Uri => "/multiplayer/route/riderscount";

        public ApiOperationRidersCount(int routeId)
        {
            this.routeId = routeId;
        }

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["routeid"] = routeId.ToString();
        }

        protected override int ParseResult(object obj)
        {
            // The return value of TryParse is ignored. A result that isn't an integer leaves
            // riderCount at 0, so a parse failure looks the same as no riders.
            int.TryParse(obj.ToString(), out var riderCount);
            return riderCount;
        }
    }
}
