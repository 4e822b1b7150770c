/*
 * Drives the cache debug screen. It looks up backend managers from the IoC container, lists every
 * CacheType value as a row name, and clears the matching manager's cached data when a row's button
 * is pressed. Start publishes the names in the order of the cacheItems array. ClearCache maps a
 * row index back through that same array, so the two stay aligned. A successful clear logs an info
 * message. The Routes, Workouts, Activities and Challenges steps log a warning and stop instead
 * when their manager is null.
 */
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Activity;
using Sydenor.Backend.AR;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Route;
using Sydenor.Backend.User;
using Sydenor.Backend.Workout;
using Sydenor.UI.Common.Screens;
using System;
using System.Collections.Generic;

namespace Sydenor.UI.DebugBar.Cache
{
    public class CacheScreenController : BaseScreenController
    {
        CacheScreenBase screen;
        CacheType[] cacheItems;
        IUserManager userManager;
        RouteManager routeManager;
        WorkoutManager workoutManager;
        IActivityManager activityManager;
        IChallengeManager challengeManager;
        ARManager arManager;

        protected override void Awake()
        {
            base.Awake();

            // Expects the CacheScreenBase on the same GameObject; that screen adds this component
            // in its Awake.
            screen = GetComponent<CacheScreenBase>();

            userManager = IoC.Get<IUserManager>();
            routeManager = IoC.Get<RouteManager>();
            workoutManager = IoC.Get<WorkoutManager>();
            activityManager = IoC.Get<IActivityManager>();
            challengeManager = IoC.Get<IChallengeManager>();
            arManager = IoC.Get<ARManager>();
        }

        protected override void Start()
        {
            base.Start();

            // Enum.GetValues returns values sorted by their underlying value, which fixes the row
            // order.
            cacheItems = (CacheType[])Enum.GetValues(typeof(CacheType));
            var data = new List<string>();

            foreach(CacheType cache in cacheItems)
            {
                data.Add(GetNameForCache(cache));
            }

            // Passes a fresh copy, so the screen's list is separate from this local one.
            screen.SetData(new List<string>(data));
        }

        public void ClearCache(int index)
        {
            // The index comes from the list row; an index outside the array throws
            // IndexOutOfRangeException.
            switch (cacheItems[index])
            {                
                case CacheType.Routes:
                    ClearRoutes();
                    break;

                case CacheType.Workouts:
                    ClearWorkouts();
                    break;

                case CacheType.Activities:
                    ClearActivities();
                    break;

                case CacheType.Challenges:
                    ClearChallenges();
                    break;

                case CacheType.AR:
                    ClearAR();
                    break;

                case CacheType.User:
                    ClearUser();
                    break;

                // Enum values without a case here are ignored and log nothing.
                default:
                    break;
            }
        }

        void ClearUser()
        {
            // With no manager resolved, a temporary UserManager with a weight of 75 is built to
            // call ClearCachedData.
            if (userManager == null)
            {
                UserManager userManager = new UserManager(new UserData { Weight = 75 }, true);
                userManager.ClearCachedData();
            } else
            {
                ((UserManager)userManager).ClearCachedData();
            }

            AfterCleaningInfo("user");
        }

        void ClearRoutes()
        {
            if (routeManager == null)
            {
                ImpossibleToClearInfo("ClearRoutes");
                return;
            }

            routeManager.ClearCachedData();

            AfterCleaningInfo("routes");
        }

        void ClearWorkouts()
        {
            if (workoutManager == null)
            {
                ImpossibleToClearInfo("ClearWorkouts");
                return;
            }

            workoutManager.ClearCachedData();

            AfterCleaningInfo("workouts");
        }

        void ClearActivities()
        {
            if (activityManager == null)
            {
                ImpossibleToClearInfo("ClearActivities");
                return;
            }

            ((ActivityManager)activityManager).RemoveAllActivities();

            AfterCleaningInfo("activities");
        }

        void ClearChallenges()
        {
            if (challengeManager == null)
            {
                ImpossibleToClearInfo("ClearChallenges");
                return;
            }

            ((ChallengeManager)challengeManager).ClearCachedData();

            AfterCleaningInfo("challenges");
        }

        void ClearAR()
        {
            arManager.ClearCachedData();

            AfterCleaningInfo("AR");
        }

        string GetNameForCache(CacheType cacheType)
        {
            // Row labels are the enum member names as written.
            return cacheType.ToString();
        }

        void ImpossibleToClearInfo(string name)
        {
            log.Warn($"{name}: The user belonging cache can be cleared while logged only! " +
            $"To remove this type of cache for all users, clear the user cache.");
        }

        void AfterCleaningInfo(string name)
        {
            log.Info($"The {name} cache should be successfully cleared!");
        }
    }
}
