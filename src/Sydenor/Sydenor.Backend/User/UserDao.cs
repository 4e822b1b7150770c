/*
 * Stores each user's profile and settings as JSON through the storage manager, under per-id keys
 * with a user entry and a settings entry. Loads discard records for which CheckId fails. GetAll
 * enumerates subkeys of the user root, keeping only names that parse as ints and whose profile
 * loads. RemoveAll goes through GetAll, so it deletes only the directories of users whose profile
 * still loads.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.User
{
    public class UserDao : BaseDao
    {
        public UserDao(IStorageManager storageManager = null) : base(storageManager) { }

        public UserData Load(int id)
        {
            var key = GetUserDataKey(id);
            var res = storage.LoadJson<UserData>(key);
            // When CheckId rejects the loaded record for this id and key, null is returned instead
            // of the object.
            if (!CheckId(res, id, key))
                return null;
            return res;
        }

        public void Save(UserData user)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            var key = GetUserDataKey(user.Id);
            storage.SaveJson(key, user);
        }

        public override void RemoveAll()
        {
            foreach (var user in GetAll())
            {
                storage.DeleteAll(GetUserDirKey(user.Id));
            }
        }

        public List<UserData> GetAll()
        {
            var key = StorageManager.CreateUserKey();
            var res = new List<UserData>();
            // The false argument is passed straight to GetSubKeys; non-numeric subkey names are
            // skipped, as are ids whose record fails to load.
            foreach (string subKey in storage.GetSubKeys(key, false))
            {
                if (int.TryParse(subKey, out int id))
                {
                    var u = Load(id);
                    if (u != null)
                        res.Add(u);
                }
            }
            return res;
        }
        
        public UserSettingsData LoadSettings(int id, bool create = true)
        {
            var key = GetUserSettingsDataKey(id);
            var settings = storage.LoadJson<UserSettingsData>(key);
            if (!CheckId(settings, id, key))
            {
                settings = null;
            }

            // A missing or rejected settings record is replaced by a new one stamped with the id
            // and the current app version with build. It is not saved here, so call SaveSettings
            // to keep it. With create false the result can be null.
            if (settings == null && create)
            {
                settings = new UserSettingsData
                {
                    Id = id,
                    AppVersion = PlatformMethods.GetApplicationVersionWithBuild(),
                };
            }

            return settings;
        }

        public void SaveSettings(UserSettingsData settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            string key = GetUserSettingsDataKey(settings.Id);
            storage.SaveJson(key, settings);
        }

        private string GetUserDirKey(int id)
        {
            return StorageManager.CreateUserKey(id);
        }

        private string GetUserDataKey(int id)
        {
            return StorageManager.CreateUserKey(id, "user");
        }
        
        private string GetUserSettingsDataKey(int id)
        {
            return StorageManager.CreateUserKey(id, "settings");
        }
    }
}
