// Stand-in for the Sydenor API server: POST /user/subscription/bindstoresubscription (deviceid, type iTunes or
// GooglePlay, identifier: {"receipt": App Store receipt} or {"purchaseData": Google Play purchase}), as
// ApiOperationBindSubscription sends it. It answers {"userid"} of the user the receipt is bound to; an empty receipt is
// refused with ReceiptIsEmpty (4083), one that the store did not issue with SubscriptionVerificationFailed (4086).
using System.Text.Json.Nodes;

namespace Sydenor.Server
{
    public sealed partial class ApiServer
    {
        /// <summary>ApiError codes of a refused store receipt (the client's BindingFailureReason).</summary>
        public const int ReceiptIsEmpty = 4083, SubscriptionVerificationFailed = 4086;

        // The answer of a subscription path, or null when the path is not one of them.
        Reply Subscription(Request r, string path)
        {
            if (r.Method + " " + path != "POST user/subscription/bindstoresubscription") return null;
            var denied = Authorized(r, out var u);
            if (denied != null) return denied;
            string receipt = ReceiptOf(r["type"], r["identifier"]);
            if (string.IsNullOrEmpty(receipt)) return Bad("The store receipt is empty.", ReceiptIsEmpty);
            int? owner = Store.BindStoreReceipt(u, receipt);
            return owner == null ? Bad("The store receipt could not be verified.", SubscriptionVerificationFailed) : Ok(new JsonObject { ["userid"] = owner });
        }

        // The App Store receipt, or the Google Play purchase token, of the identifier.
        static string ReceiptOf(string type, string identifier)
        {
            JsonNode id;
            try { id = string.IsNullOrEmpty(identifier) ? null : JsonNode.Parse(identifier); }
            catch (System.Text.Json.JsonException) { return null; }
            return type switch
            {
                "iTunes" => id?["receipt"]?.ToString(),
                "GooglePlay" => id?["purchaseData"]?["purchaseToken"]?.ToString(),
                _ => null,
            };
        }
    }
}
