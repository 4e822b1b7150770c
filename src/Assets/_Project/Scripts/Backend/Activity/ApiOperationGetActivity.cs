/*
 * Requests one workout's details from "/workout/detail" using version 2 of the parameters, and
 * asks only for the cadence, speed, power and distance time series. The reply is handed to
 * ActivityDataFactory.ParseVirtualPartnerActivity, which decodes the compressed time series.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Activity
{
    public class ApiOperationGetActivity : ApiOperation<ActivityApiData>
    {
        private readonly int id;

        public ApiOperationGetActivity(int id)
        {
            this.id = id;
        }

        protected override string Uri => "/workout/detail";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["v"] = "2";
            p["workoutid"] = id.ToString();

            var attrs = new List<SydenorAttribute>
            {
                SydenorAttribute.Cadence,
                SydenorAttribute.Speed,
                SydenorAttribute.Power,
                SydenorAttribute.Distance
            };
            // The enum values are sent as their numeric ids, formatted as a JSON-style array by
            // JsonConvertor.FormatArray.
            var attrsF = attrs.Select(a => (int) a);
            p["timeseriesids"] = JsonConvertor.FormatArray(attrsF);
        }

        protected override ActivityApiData ParseResultObject(IDictionary<string, object> json)
        {
            return ActivityDataFactory.ParseVirtualPartnerActivity(json);
        }
    }
}
