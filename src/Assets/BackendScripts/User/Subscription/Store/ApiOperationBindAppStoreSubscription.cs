/*
 * Builds the bind request for an App Store subscription. The base class supplies the device id and
 * store type, and this subclass adds the receipt, wrapped in a small JSON object, as the
 * identifier parameter.
 */
using System.Collections.Generic;
using fastJSON;

namespace Sydenor.Backend.User.Subscription.Store
{
    public class ApiOperationBindAppStoreSubscription : ApiOperationBindSubscription
    {
        private const string StoreType = "iTunes";
        
        private readonly string receipt;

        public ApiOperationBindAppStoreSubscription(string receipt) : base(StoreType)
        {
            this.receipt = receipt;
        }

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // The base parameters must be set first. This override then only adds the identifier
            // field on top of them.
            base.SetUpParameters(p);
            
            var dict = new Dictionary<string, string>
            {
                ["receipt"] = receipt
            };
            p["identifier"] = JSON.ToJSON(dict);
        }
    }
}
