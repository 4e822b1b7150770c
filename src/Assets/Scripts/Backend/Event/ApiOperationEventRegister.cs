/*
 * Describes the POST that registers for one event by id, with an optional password. The base
 * ApiOperation sends it using the parameters set up here.
 */
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Event {
    public class ApiOperationEventRegister : ApiOperation {

        protected readonly int id;
        public string Password;

        public ApiOperationEventRegister(int id, ApiManager apiManager = null) : base(apiManager) {
            this.id = id;
        }

        protected override string Uri => "/multiplayer/event/register";

        protected override HttpMethod HttpMethod => HttpMethod.Post;

        protected override void SetUpParameters(IDictionary<string, string> p) {
            p["id"] = id.ToString();
            // The password key is left out entirely when no password is given.
            if (Password != null) {
                p["password"] = Password;
            }
        }
    }
}
