/*
 * Sends the same parameters as registration, the id and any Password, but as a DELETE to the same
 * URI.
 */
using System.Net.Http;

namespace Sydenor.Backend.Event {
    public class ApiOperationEventUnregister : ApiOperationEventRegister {

        public ApiOperationEventUnregister(int id) : base(id) { }

        protected override HttpMethod HttpMethod => HttpMethod.Delete;
    }
}
