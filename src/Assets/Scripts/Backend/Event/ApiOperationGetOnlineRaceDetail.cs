/*
 * Fetches one online race by id. EventDataFactory.ParseOnlineRaceDetail parses the response
 * object, reading the event from "onlinerace" and the rider list from "racers".
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Event {
    public class ApiOperationGetOnlineRaceDetail : ApiOperation<EventData> {
        
        private readonly int id;

        public ApiOperationGetOnlineRaceDetail(int id) {
            this.id = id;
        }

        protected override string Uri => "/multiplayer/onlinerace/detail";

        protected override void SetUpParameters(IDictionary<string, string> p) {
            p["id"] = id.ToString();
        }

        protected override EventData ParseResultObject(IDictionary<string, object> json) {
            return EventDataFactory.ParseOnlineRaceDetail(json);
        }
    }
}
