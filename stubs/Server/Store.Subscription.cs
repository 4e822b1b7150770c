// Stand-in for the Sydenor API server: the subscriptions bought in an app store. The server takes a store receipt only if
// the store issued it (IsIssuedStoreReceipt: the host asks the billing stand-in, which issues receipts only to a purchase
// that a test approved); a receipt gives its first user a subscription and stays bound to that user.
using System;
using System.Collections.Generic;

namespace Sydenor.Server
{
    public sealed partial class Store
    {
        /// <summary>The length of the subscription that a store receipt gives.</summary>
        public const int StoreSubscriptionSeconds = 30 * 24 * 3600;

        readonly Dictionary<string, int> boundStoreReceipts = new Dictionary<string, int>();

        /// <summary>Whether the app store issued the receipt (an App Store receipt, a Google Play purchase token).
        /// Without a store behind it, none was.</summary>
        public Func<string, bool> IsIssuedStoreReceipt { get; set; } = receipt => false;

        /// <summary>Binds an issued store receipt: the first user to bind it gets a PREMIUM subscription. Returns the user
        /// the receipt is bound to, or null for a receipt that the store did not issue.</summary>
        internal int? BindStoreReceipt(User u, string receipt)
        {
            if (!IsIssuedStoreReceipt(receipt)) return null;
            lock (this)
            {
                if (boundStoreReceipts.TryGetValue(receipt, out int owner)) return owner;
                boundStoreReceipts[receipt] = u.Id;
                u.SubscriptionType = "PREMIUM";
                u.SubscriptionEnd = Now + StoreSubscriptionSeconds;
            }
            Touch(u);
            return u.Id;
        }
    }
}
