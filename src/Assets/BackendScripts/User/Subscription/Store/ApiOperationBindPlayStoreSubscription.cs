/*
 * Builds the bind request for a Google Play subscription. The base class supplies the device id
 * and store type, and this subclass nests the purchase data inside a JSON identifier parameter.
 */
using System.Collections.Generic;
using fastJSON;

namespace Sydenor.Backend.User.Subscription.Store
{
    public class ApiOperationBindPlayStoreSubscription : ApiOperationBindSubscription
    {
        private const string StoreType = "GooglePlay";

        private readonly string inAppPurchaseDataJson;

        public ApiOperationBindPlayStoreSubscription(string inAppPurchaseDataJson) : base(StoreType)
        {
            this.inAppPurchaseDataJson = inAppPurchaseDataJson;
        }

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            base.SetUpParameters(p);
            
            var dict = new Dictionary<string, object>
            {
                ["purchaseData"] = JSON.Parse(inAppPurchaseDataJson)
            };
            p["identifier"] = JSON.ToJSON(dict);
        }
    }
}
