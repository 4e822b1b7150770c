/*
 * Adds a route to the user's favourites or removes it, based on the operation type chosen at
 * construction. Add is sent as PUT and removal as DELETE to the same path, with the route id as a
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Route
{
    public class ApiOperationFavourite : ApiOperation
    {
        private readonly OperationFavouriteType type;
        private readonly int routeId;


        protected override String Uri => "/user/route/favourite";

        protected override HttpMethod HttpMethod
        {
            get
            {
                switch (type)
                {
                    case OperationFavouriteType.Add:
                        return HttpMethod.Put;
                    case OperationFavouriteType.Remove:
                        return HttpMethod.Delete;
                    // Any type other than Add, Remove included, is sent as DELETE.
                    default:
                        return HttpMethod.Delete;
                }
            }
        }

        public ApiOperationFavourite(int routeId, OperationFavouriteType type)
        {
            this.routeId = routeId;
            this.type = type;
        }

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["routeid"] = routeId.ToString();
        }
    }
}
