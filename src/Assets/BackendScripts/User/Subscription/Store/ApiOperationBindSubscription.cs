/*
 * Common POST request that binds a store subscription to the current user, and reads the response
 * as a user id. Subclasses call this SetUpParameters first and then add their own identifier
 * field.
 */
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;
using Sydenor.Backend.Platform;
using Caliburn.Micro;

namespace Sydenor.Backend.User.Subscription.Store
{
    public abstract class ApiOperationBindSubscription : ApiOperation<int>
    {
        private readonly string deviceId;
        private readonly string storeType;

        public ApiOperationBindSubscription(string storeType) : base()
        {
            // The device id is read once, at construction, through the IoC container.
            // PlatformMethods must therefore be registered before any bind operation is created.
            var platformMethods = IoC.Get<PlatformMethods>();
            this.deviceId = platformMethods.DeviceId();
            this.storeType = storeType;
        }

        protected override HttpMethod HttpMethod => HttpMethod.Post;

        protected override string Uri => "/user/subscription/bindstoresubscription";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["deviceid"] = deviceId;
            p["type"] = storeType;
        }

        protected override int ParseResultObject(IDictionary<string, object> json)
        {
            // Returns 0 when the response has no userid field.
            return json.GetInt("userid", 0);
        }
    }
}
