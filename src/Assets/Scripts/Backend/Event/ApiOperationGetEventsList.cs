/*
 * Requests the event list and parses the response array into EventData objects through
 * EventDataFactory.ParseEvents.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Event {
    public class ApiOperationGetEventsList : ApiOperation<List<EventData>> {
        private readonly ApiEventFilter filter;

        public ApiOperationGetEventsList(ApiEventFilter filter, ApiManager api = null) : base(api) {
            this.filter = filter;
        }

        protected override string Uri => "/multiplayer/event/list";

        protected override List<EventData> ParseResultArray(IList<object> json) {
            return EventDataFactory.ParseEvents(json);
        }

        /// <summary>
        /// A null filter adds no parameters. Otherwise every entry from ToParamDict is copied in,
        /// including the limit, which is always present.
        /// </summary>
        protected override void SetUpParameters(IDictionary<string, string> p) {
            if (filter != null) {
                foreach (var pair in filter.ToParamDict()) {
                    p.Add(pair);
                }
            }
        }
    }
}
