/*
 * Stores and reads activity records as JSON through the storage member of BaseDao, under keys
 * built from this dao's user id, the "activities" segment and a numeric local id. Load treats a
 * record that belongs to another user as absent and moves it aside with MoveError. If the stored
 * LocalId does not match the key, Load logs it and corrects it on the returned object. Save gives
 * an activity a new local id when it has none, so LocalId is only meaningful after a Save. LoadAll
 * and RemoveAll walk the subkeys of the activities key and ignore any subkey that is not an
 * integer.
 */
using System.Collections.Generic;
using Sydenor.Backend.Storage;
using PeldaRia.Logging;

namespace Sydenor.Backend.Activity {
    /// <summary>
    /// Activity data is separated from user and stored to userId/activities/localId.
    /// </summary>
    public class ActivityDao : BaseDao {
        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Fixed at construction; every key this dao builds and the owner check in Load depend on
        /// it.
        /// </summary>
        private readonly int userId;

        public ActivityDao(int userId) : base(null){
            this.userId = userId;
        }

        public ActivityData Load(int localId) {
            var key = GetActivityKey(localId);
            var data = storage.LoadJson<ActivityData>(key);
            if (data == null) {
                return null;
            }
            // A record whose UserId differs from this dao's user is moved out with MoveError and
            // returned as null, so LoadAll leaves it out.
            if (data.UserId != userId) {
                log.Error($"Load: wrong UserId: {data.UserId}, key: {key}");
                storage.MoveError(key);
                return null;
            }
            // Only the returned object is corrected; the stored JSON keeps the old LocalId until
            // the record is saved again.
            if (data.LocalId != localId) {
                log.Error($"Load: wrong LocalId: {data.LocalId}, key: {key}");
                data.LocalId = localId;
            }
            return data;
        }

        public void Save(ActivityData activity) {
            // A LocalId of zero or less means the activity has never been stored. FindNewKey
            // receives GetActivityKey to build candidate keys, and the id it chooses is written
            // back onto the activity before the save.
            if (activity.LocalId <= 0) {
                activity.LocalId = storage.FindNewKey(GetActivityKey);
            }
            var key = GetActivityKey(activity.LocalId);
            storage.SaveJson(key, activity);
        }

        public List<ActivityData> LoadAll() {
            var activityPath = GetActivitiesKey();
            var activities = new List<ActivityData>();
            foreach (var key in storage.GetSubKeys(activityPath)) {
                // Subkeys that do not parse as int are skipped. Parsed keys still go through Load,
                // so foreign-user records are moved aside rather than returned.
                if (int.TryParse(key, out var intKey)) {
                    var activity = Load(intKey);
                    if (activity != null) {
                        activities.Add(activity);
                    }
                }
            }
            return activities;
        }

        public void Delete(ActivityData activity) {
            var localId = activity.LocalId;
            // Without a positive LocalId there is no key to delete, so the method only logs an
            // error.
            if (localId <= 0) {
                log.Error("Cannot delete activity without LocalId");
                return;
            }
            storage.Delete(GetActivityKey(localId));
        }

        public override void RemoveAll() {
            var activityPath = GetActivitiesKey();
            foreach (var key in storage.GetSubKeys(activityPath)) {
                // Only integer subkeys are deleted; any other entries under activities stay in
                // place.
                if (int.TryParse(key, out var intKey)) {
                    storage.Delete(GetActivityKey(intKey));
                }
            }
        }

        private string GetActivitiesKey() {
            return StorageManager.CreateUserKey(userId, "activities");
        }

        private string GetActivityKey(int localId) {
            return StorageManager.CreateUserKey(userId, "activities", localId);
        }
    }
}
