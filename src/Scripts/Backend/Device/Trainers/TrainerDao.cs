/*
 * Persists the trainer list as JSON under a single storage key, used for loading, saving and
 * removal.
 */
using Sydenor.Backend.Storage;
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Device.Trainers
{
    public class TrainerDao : BaseDao
    {
        public List<TrainerData> LoadTrainers()
        {
            return storage.LoadJson<List<TrainerData>>(GetTrainersKey());
        }

        public void SaveTrainers(IEnumerable<TrainerData> trainers)
        {
            if (trainers == null)
                throw new ArgumentNullException(nameof(trainers));

            // Saved unencrypted; a null list is rejected before storage is touched.
            storage.SaveJson(GetTrainersKey(), trainers, encrypt: false);
        }

        public override void RemoveAll()
        {
            storage.Delete(GetTrainersKey());
        }

        /// <summary>
        /// Every method uses this one key, so a save replaces the whole stored list.
        /// </summary>
        private static string GetTrainersKey()
        {
            return StorageManager.CreateKey("trainers", "trainers");
        }
    }
}
