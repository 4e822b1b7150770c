/*
 * Fetches the route list from the search filter and parses the JSON array into RouteInfoData items
 * through RouteDataFactory.ParseInfoList. One constructor takes a full filter. The other builds a
 * filter from just a category and a sport profile.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Route
{
    public class ApiOperationGetRoutesList : ApiOperation<IReadOnlyList<RouteInfoData>>
    {
        private readonly RouteSearchFilter filter;

        public ApiOperationGetRoutesList(RouteSearchFilter filter)
        {
            this.filter = filter;
        }

        /// <summary>
        /// The filter built here leaves Name, ArFirst and SupportsAr at their defaults, so only
        /// category and sport narrow the search.
        /// </summary>
        public ApiOperationGetRoutesList(int categoryId, SportProfile sportProfile)
        {
            filter = new RouteSearchFilter{ CategoryId = categoryId, SportProfile = sportProfile };
        }

        protected override String Uri => "/route/list";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // The version parameter is always sent. Every other parameter is added only when it
            // narrows the search.
            p["v"] = "2";
            // A category id of 0 or less means no category filter.
            if (filter.CategoryId > 0)
            {
                p["category"] = filter.CategoryId.ToString();
            }

            if (!String.IsNullOrEmpty(filter.Name))
            {
                p["name"] = filter.Name;
            }

            if (filter.ArFirst)
            {
                p["arfirst"] = "1";
            }

            if (filter.SupportsAr)
            {
                p["supportsar"] = "1";
            }

            // Profiles other than Cycling and Running add no suitability flag.
            switch (filter.SportProfile)
            {
                case SportProfile.Cycling:
                    p["suitableforcycling"] = "1";
                    break;
                case SportProfile.Running:
                    p["suitableforrunning"] = "1";
                    break;
            }
        }

        protected override IReadOnlyList<RouteInfoData> ParseResultArray(IList<object> json)
        {
            return RouteDataFactory.ParseInfoList(json);
        }
    }
}
