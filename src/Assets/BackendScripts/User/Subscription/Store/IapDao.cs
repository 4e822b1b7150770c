/*
 * Persists a single store receipt string under one fixed storage key. DeleteReceipt and RemoveAll
 * are the same operation, because that key is all this DAO stores.
 */
using System;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.User.Subscription.Store
{
    public class IapDao : BaseDao
    {
        private const string StorageKey = "str";

        public string LoadReceipt()
        {
            return storage.LoadString(StorageKey);
        }

        public void SaveReceipt(string receipt)
        {
            // A null receipt is refused rather than stored. Use DeleteReceipt to clear the value.
            if (receipt == null) throw new ArgumentNullException(nameof(receipt));
            storage.SaveString(StorageKey, receipt);
        }

        public void DeleteReceipt()
        {
            RemoveAll();
        }

        public override void RemoveAll()
        {
            storage.Delete(StorageKey);
        }
    }
}
