/*
 * Manages one user's workouts on top of CategoryItemsManager. Category and per-category lists come
 * from the workout API operations supplied by the overrides. Details of a single workout go
 * through a CacheSync keyed by workout id, which loads from ItemsDao and refreshes from the server
 * with RefreshWorkout. Favouriting, importing and renaming a workout on the server each end by
 * writing to ItemsDao and publishing WorkoutRefreshedMessage, and deleting removes the local row.
 * FTP test workouts, with negative ids, and a default recommended route are built locally without
 * any server call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Api;
using Sydenor.Backend.Category;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Utils;
using PeldaRia.Utils;

namespace Sydenor.Backend.Workout
{
    public class WorkoutManager : CategoryItemsManager<WorkoutData>
    {
        /// <summary>
        /// The FTP test category uses the negative id -1. GetFtpTests also numbers its tests
        /// downward from this value: -1, -2 and -3.
        /// </summary>
        public const int FtpTestsCategoryId = -1;
        public const int CreatedCategoryId = 2;
        public const int RecommendedCategoryId = 13;
        public const int TrainingPeaksCategoryId = 11;

        /// <summary>
        /// CreateFtpTest gives the 20-minute measured interval the id FtpTestMeasuredIntervalId, so
        /// it can be told apart from the warmup and cooldown intervals.
        /// </summary>
        public static readonly TimeSpan FtpTestMeasuredIntervalDuration = TimeSpan.FromMinutes(20);
        public const int FtpTestMeasuredIntervalId = -1;

        /// <summary>
        /// Detail cache keyed by workout id. It reads from ItemsDao.Load, refreshes through
        /// RefreshWorkout, and takes the base class's DataSyncSpan as its span.
        /// </summary>
        private readonly CacheSync<int, WorkoutData> detailCacheSync;

        public const string Type = "workouts";

        private int userId;


        /// <summary>
        /// The same userId and the Type string go to both the category DAO and the item DAO.
        /// </summary>
        public WorkoutManager(int userId)
            : base(new WorkoutCategoryDao(userId, Type), new WorkoutDao(userId, Type))
        {
            detailCacheSync = new CacheSync<int, WorkoutData>(ItemsDao.Load, RefreshWorkout, DataSyncSpan);
        }

        /// <summary>
        /// Besides the base clearing, every entry in the detail cache is marked expired.
        /// </summary>
        public override void ClearCachedData()
        {
            base.ClearCachedData();
            detailCacheSync.SetExpiredAll();
        }

        protected override ApiOperationGetCategories GetCategoriesApiOperation => new ApiOperationGetWorkoutCategories();

        protected override ApiOperation<IReadOnlyList<WorkoutData>> GetCategoryItemsApiOperation(int categoryId)
        {
            return new ApiOperationGetWorkoutList(categoryId);
        }

        /// <summary>
        /// Returns whatever CacheSync.Get gives for the id. UpdateWorkout allows for this being
        /// null.
        /// </summary>
        public WorkoutData GetWorkout(int workoutId)
        {
            return detailCacheSync.Get(workoutId);
        }

        /// <summary>
        /// ConfigureAwait(false) means the caller can resume off its original thread.
        /// </summary>
        public async Task<WorkoutData> GetFreshWorkoutAsync(int workoutId, CancellationToken token)
        {
            return await detailCacheSync.GetFreshAsync(workoutId, token).ConfigureAwait(false);
        }

        public async Task<bool> AddToFavourites(int workoutId)
        {
            return await SetFavouriteWorkout(workoutId, OperationFavouriteType.Add);
        }

        public async Task<bool> RemoveFromFavourites(int workoutId)
        {
            return await SetFavouriteWorkout(workoutId, OperationFavouriteType.Remove);
        }

        /// <summary>
        /// The local row is deleted only when the server reports success. On failure the method
        /// returns quietly and the local copy is kept.
        /// </summary>
        public async Task DeleteWorkout(int workoutId)
        {
            ApiOperationDeleteWorkout apiOperation = new ApiOperationDeleteWorkout(workoutId);
            if (!await apiOperation.SendAsync(false))
            {
                return;
            }

            ItemsDao.Delete(data => data.Id == workoutId);
        }

        public async Task<List<WorkoutEffortData>> GetWorkoutEfforts(int workoutId, string userName)
        {
            ApiOperationGetWorkoutEfforts apiOperation = new ApiOperationGetWorkoutEfforts(workoutId, userName);
            return await apiOperation.SendAsync(false);
        }

        /// <summary>
        /// The change is sent first, then the workout is fetched again so the stored copy carries
        /// the new favourite state. The result is false if the fetch returns null or if either step
        /// throws.
        /// </summary>
        private async Task<bool> SetFavouriteWorkout(int workoutId, OperationFavouriteType type)
        {
            try
            {
                await new ApiOperationFavouriteWorkout(workoutId, type).SendAsync(true);
                return await RefreshWorkout(workoutId, CancellationToken.None) != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Serves both as the detail cache's refresh function and as the refetch step for
        /// favourites. The data is stored, WorkoutRefreshedMessage is published, and the count
        /// returned by AddOrUpdate is compared with MaxNumberOfCachedItems to decide whether
        /// TryClearCachedData should clear.
        /// </summary>
        private async Task<WorkoutData> RefreshWorkout(int workoutId, CancellationToken token)
        {
            ApiOperationGetWorkout apiOperation = new ApiOperationGetWorkout(workoutId);
            WorkoutData data = await apiOperation.SendAsync(token, false).ConfigureAwait(false);
            if (data == null)
            {
                return null;
            }
            int count = ItemsDao.AddOrUpdate(data);
            messenger.PublishOnCurrentThread(new WorkoutRefreshedMessage(data));
            TryClearCachedData(count > MaxNumberOfCachedItems);
            return data;
        }


        /// <summary>
        /// Sends the categories out as a workout-specific message.
        /// </summary>
        protected override void PublishMessageAfterRefreshCategories(IReadOnlyList<CategoryData> categories)
        {
            messenger.PublishOnCurrentThread(new WorkoutCategoriesRefreshedMessage(categories));
        }

        /// <summary>
        /// Sends the items of one category, together with that category's id, as a workout-specific
        /// message.
        /// </summary>
        protected override void PublishMessageAfterRefreshCategoriesByCategoryId(int categoryId, IReadOnlyList<WorkoutData> itemsList)
        {
            messenger.PublishOnCurrentThread(new WorkoutsCategoryItemsRefreshedMessage(categoryId, itemsList));
        }

        /// <summary>
        /// The import request has a 60-second timeout. If it succeeds, result.Workout goes through
        /// the same store, publish and size-check steps as RefreshWorkout. A null result returns
        /// null and leaves the local data untouched.
        /// </summary>
        public async Task<WorkoutImportResultData> ImportWorkout(string filename, string importFileContent, CancellationToken token)
        {
            WorkoutImportRequestData data = new WorkoutImportRequestData
                                            {
                                                FileName = filename,
                                                Content = importFileContent
                                            };
            ApiOperationImportWorkout apiOperation = new ApiOperationImportWorkout(data, TimeSpan.FromSeconds(60));
            WorkoutImportResultData result = await apiOperation.SendAsync(token, false);
            if (result == null)
            {
                return null;
            }
            int count = ItemsDao.AddOrUpdate(result.Workout);
            messenger.PublishOnCurrentThread(new WorkoutRefreshedMessage(result.Workout));
            TryClearCachedData(count > MaxNumberOfCachedItems);
            return result;
        }

        /// <summary>
        /// The server is updated first, and nothing local changes if that fails. If no local
        /// workout can be found afterwards, the method still returns true because the server change
        /// went through.
        /// </summary>
        public async Task<bool> UpdateWorkout(int workoutId, string newName, string description, CancellationToken token)
        {
            WorkoutUpdateData workoutData = new WorkoutUpdateData()
                                            {
                                                Name = newName,
                                                Description = description
                                            };

            ApiOperationUpdateWorkout apiOperation = new ApiOperationUpdateWorkout(workoutId, workoutData);
            if (!await apiOperation.SendAsync(token, false))
            {
                return false;
            }

            WorkoutData workout = GetWorkout(workoutId);
            if (workout == null)
            {
                return true;
            }

            // The existing object is patched in place instead of being fetched again. It is then
            // saved and announced the same way as a refreshed workout.
            workout.Name = newName;
            workout.Description = description;
            ItemsDao.AddOrUpdate(workout);
            messenger.PublishOnCurrentThread(new WorkoutRefreshedMessage(workout));
            return true;
        }

        /// <summary>
        /// Fixed route id, also used as the Id of GetDefaultRecommendedRoute.
        /// </summary>
        public static int GetDefaultRecommendedRouteId()
        {
            return 78756;
        }

        /// <summary>
        /// Built entirely from constant values, with no server or DAO access.
        /// </summary>
        public static RouteInfoData GetDefaultRecommendedRoute()
        {
            return new RouteInfoData
                   {
                       Name = "Provance - Francie",
                       VideoScreen = "https://cdn.example/routes/78756/video/thumbnail_313x147.png",
                       Length = 34650,
                       Upclimb = 281,
                       CountryCode = "FR",
                       Id = GetDefaultRecommendedRouteId()
                   };
        }

        /// <summary>
        /// Returns three tests that differ only in warmup and cooldown length: 2, 5 or 10 minutes.
        /// Their ids are -1, -2 and -3.
        /// </summary>
        public static List<WorkoutData> GetFtpTests(int baseFtp)
        {
            return new List<WorkoutData>
                   {
                       CreateFtpTest(FtpTestsCategoryId, baseFtp, TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(2)),
                       CreateFtpTest(FtpTestsCategoryId - 1, baseFtp, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5)),
                       CreateFtpTest(FtpTestsCategoryId - 2, baseFtp, TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(10)),
                   };
        }

        public static CategoryData GetFtpTestsCategory()
        {
            return new CategoryData()
                   {
                       Id = FtpTestsCategoryId,
                       Name = I18n.Workout.Get("ftpTestsCategoryName")
                   };
        }

        /// <summary>
        /// With baseFtp 200 and a 5-minute warmup and cooldown, the result is 300 s at 100 W, then
        /// 1200 s at 200/0.95 ≈ 210.5 W, then 300 s at 100 W. Type is Power, so PrimaryValue is in
        /// watts. Only the middle interval gets an explicit Id.
        /// </summary>
        public static WorkoutData CreateFtpTest(int id, int baseFtp, TimeSpan warmupDuration, TimeSpan cooldownDuration)
        {
            WorkoutData ftpTest = new WorkoutData()
                                  {
                                      Intervals = new List<WorkoutIntervalData>
                                                  {
                                                      new WorkoutIntervalData
                                                      {
                                                          Duration = (float)warmupDuration.TotalSeconds,
                                                          PrimaryValue = baseFtp * 0.5f
                                                      },
                                                      new WorkoutIntervalData
                                                      {
                                                          Id = FtpTestMeasuredIntervalId,
                                                          Duration = (float)FtpTestMeasuredIntervalDuration.TotalSeconds,
                                                          PrimaryValue = baseFtp / 0.95f
                                                      },
                                                      new WorkoutIntervalData
                                                      {
                                                          Duration = (float)cooldownDuration.TotalSeconds,
                                                          PrimaryValue = baseFtp * 0.5f
                                                      },
                                                  }
                                  };
            // Duration is filled in after the intervals exist, as the sum of their durations in
            // seconds: 1800 in the example above. The name is formatted with the warmup length in
            // minutes.
            ftpTest.Duration = ftpTest.Intervals.Sum(i => i.Duration);
            ftpTest.Name = string.Format(I18n.Workout.Get("ftpTestName"), warmupDuration.TotalMinutes);
            ftpTest.Description = I18n.Workout.Get("ftpTestDescription");
            ftpTest.Id = id;
            ftpTest.Type = WorkoutType.Power;
            return ftpTest;
        }
    }
}
