/*
 * In-memory IActivityManager that uses no storage or network. The constructor creates six
 * activities whose start times are spaced one day apart, each with a TotalTime of 2160. Their
 * import state cycles with the index modulo 3: indices 0 and 3 get a default record in the
 * Importing state, 1 and 4 get an Error record, and 2 and 5 get none. StartImport only attaches an
 * Importing record whose id is the current file time. Refreshing just waits 500 ms, and
 * GetActivityFromApi always returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Activity
{
    public class ActivityManagerMock : IActivityManager , IRefreshable
    {
        private readonly int userId;

        private List<ActivityData> activities = new List<ActivityData>();

        public ActivityManagerMock(int userId)
        {
            this.userId = userId;
            CreateActivities();
        }

        public void Init()
        {
        }

        public IReadOnlyList<ActivityData> GetAllNotImported()
        {
            // Returns a copy, so callers cannot change the internal list.
            return activities.ToList();
        }

        public void Save(ActivityData activity)
        {
            activity.UserId = userId;
            // Any existing equal entry is removed before adding, so a saved activity appears once
            // and moves to the end.
            activities.Remove(activity);
            activities.Add(activity);
        }

        public void StartImport(ActivityData activity)
        {
            var guid = DateTimeUtils.Now.ToFileTimeUtc().ToString();
            activity.Import = new ActivityImportData()
            {
                Id = guid
            };
        }

        public bool IsSending(int localId)
        {
            return false;
        }

        public Task<ActivityApiData> GetActivityFromApi(int id, CancellationToken token)
        {
            return Task.FromResult<ActivityApiData>(null);
        }

        async Task IRefreshable.RefreshAsync()
        {
            await Task.Delay(500);
        }

        private void CreateActivities()
        {
            var FTime = 2160;

            for (var i = 0; i < 6; i++)
            {
                var activity = new ActivityData
                {
                    UserId = userId,
                    Name = "Mock activity " + i,
                    StartTimeUtc = DateTime.UtcNow - TimeSpan.FromDays(i),
                    TotalTime = FTime
                };
                // Remainder 2 has no case, so those activities keep Import null.
                switch (i % 3)
                {
                    case 0:
                        activity.Import = new ActivityImportData();
                        break;
                    case 1:
                        activity.Import = new ActivityImportData {State = ActivityImportState.Error};
                        break;
                }

                activities.Add(activity);
            }
        }

        public void DeleteActivity(ActivityData activity)
        {
            throw new NotImplementedException();
        }
    }
}
