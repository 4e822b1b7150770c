/*
 * Keeps one receipt string in device storage under a single fixed key, so load, save and delete
 * all address the same entry. SaveReceipt rejects null with ArgumentNullException before storage
 * is touched.
 */
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.User.Subscription.Store
{
    /// <summary>
    /// Reads/writes encrypted receipt to device storage
    /// </summary>
    public class AppStoreDao : BaseDao
    {
        private const string StorageKey = "str";
        
        public string LoadReceipt()
        {
            return storage.LoadString(StorageKey);
        }

        public void SaveReceipt(string receipt)
        {
            if (receipt == null) throw new System.ArgumentNullException(nameof(receipt));
            
            storage.SaveString(StorageKey, receipt);
        }

        public void DeleteReceipt()
        {
            storage.Delete(StorageKey);
        }

        public AppStoreDao() : base(null)
        {
        }
    }
}
