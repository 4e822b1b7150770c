/*
 * Submits a user's rating for a route as a POST with the route id and the rating as parameters.
 * The rating is sent exactly as passed, with no range check here.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Route
{
    public class ApiOperationRateRoute : ApiOperation
    {
        private int routeId;
        private int rating;
        protected override string Uri => "/user/route/rate";

        protected override HttpMethod HttpMethod
        {
            get
            {
                return HttpMethod.Post;
            }

        }

        public ApiOperationRateRoute(int routeId, int rating)
        {
            this.routeId = routeId;
            this.rating = rating;
        }

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["routeid"] = routeId.ToString();
            p["rating"] = rating.ToString();
        }
    }
}
