/*
 * Keeps the last fetched feature flags in local storage so they can be read back offline. Loading,
 * saving and removing all use one key, built from the user id given to the constructor.
 */
using System.Collections.Generic;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Feature
{
    public class FeatureDao : BaseDao
    {
        private readonly int userId;

        public FeatureDao(int userId = -1) : base()
        {
            this.userId = userId;
        }

        public List<FeatureFlag> LoadFlags()
        {
            // When nothing is stored yet, an empty list is returned rather than null.
            return storage.LoadJson<List<FeatureFlag>>(GetFeaturesKey()) ?? new List<FeatureFlag>(0);
        }

        public void SaveFlags(IEnumerable<FeatureFlag> featureFlags)
        {
            //Feature flags are saved for future usage in case that there is no Internet connection.
            storage.SaveJson(GetFeaturesKey(), featureFlags, false);
        }

        public override void RemoveAll()
        {
            storage.Delete(GetFeaturesKey());
        }

        private string GetFeaturesKey()
        {
            return StorageManager.CreateUserKey(userId, "features");
        }
    }
}
