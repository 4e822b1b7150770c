/*
 * Serves the trainer list from a one-day cache, which is loaded from local storage and refreshed
 * from the trainers API. A successful refresh saves the new list before publishing
 * TrainersRefreshedMessage, so listeners see data that is already stored. Clearing the cached data
 * deletes the stored list and marks the cache expired.
 */
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Utils;
using PeldaRia.Utils.Clocks;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sydenor.Backend.Device.Trainers
{
    [UsedImplicitly]
    public class TrainerManager : ICachedData
    {
        private static readonly TimeSpan SyncSpan = TimeSpan.FromDays(1);

        private readonly IEventAggregator messenger;
        private readonly TrainerDao dao;
        private readonly CacheSyncOne<IReadOnlyList<TrainerData>> cacheSync;

        public TrainerManager()
        {
            messenger = IoC.Get<IEventAggregator>();
            dao = new TrainerDao();
            // The loader and refresher are handed to the cache, which decides when each is called.
            cacheSync = new CacheSyncOne<IReadOnlyList<TrainerData>>(
                dao.LoadTrainers, RefreshTrainers, SyncSpan);
        }

        public void ClearCachedData()
        {
            dao.RemoveAll();
            // Deletes the stored copy first, then expires the cache so the next access does not
            // reuse it.
            cacheSync.SetExpired();
        }

        public IReadOnlyList<TrainerData> GetTrainers()
        {
            return cacheSync.Get();
        }

        public Task<IReadOnlyList<TrainerData>> GetFreshTrainersAsync()
        {
            return cacheSync.GetFreshAsync();
        }

        private async Task<IReadOnlyList<TrainerData>> RefreshTrainers()
        {
            var trainers = await new ApiOperationGetTrainers().SendAsync(false).ConfigureAwait(false);
            // A failed fetch returns null without saving or publishing, so the previously stored
            // list remains.
            if (trainers == null)
                return null;

            dao.SaveTrainers(trainers);
            // Published only after the save succeeds, on the calling thread.
            messenger.PublishOnCurrentThread(new TrainersRefreshedMessage(trainers));
            return trainers;
        }
    }

    public class TrainersRefreshedMessage
    {
        public IReadOnlyList<TrainerData> Trainers { get; }

        public TrainersRefreshedMessage(IReadOnlyList<TrainerData> trainers)
        {
            Trainers = trainers;
        }
    }
}
