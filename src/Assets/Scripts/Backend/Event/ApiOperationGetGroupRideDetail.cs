/*
 * Fetches one group ride by id. The response object is parsed into GroupRideData, reading the
 * event from "event" and the rider list from "participants".
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Event {
    public class ApiOperationGetGroupRideDetail : ApiOperation<GroupRideData> {
        
        private readonly int id;

        /// <summary>
        /// Uses the base constructor without arguments, so no ApiManager can be passed in here.
        /// </summary>
        public ApiOperationGetGroupRideDetail(int id) {
            this.id = id;
        }

        protected override string Uri => "/multiplayer/groupride/detail";

        protected override void SetUpParameters(IDictionary<string, string> p) {
            p["id"] = id.ToString();
        }

        protected override GroupRideData ParseResultObject(IDictionary<string, object> json) {
            return EventDataFactory.ParseGroupRideDetail(json);
        }
    }
}
