/*
 * Creates each kind of training for the current user, keeps them in a list and looks them up by
 * type. Every created training is subscribed to its StateChanged event. When a training reports it
 * is finished, it is unsubscribed and dropped. On every state change the manager checks that at
 * most one training is in progress and throws otherwise. Trainings that never finish stay in the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Workout;
using PeldaRia.Logging;

namespace Sydenor.Backend.Training
{
    public class TrainingManager
    {
        private readonly IUserManager userManager;
        private readonly List<ITraining> trainings;
        private static readonly NLogger log = SydenorLogger.GetLogger();

        public TrainingManager()
        {
            // The user manager is taken from the Caliburn.Micro IoC container, so it must be
            // registered before a manager is constructed.
            userManager = Caliburn.Micro.IoC.Get<IUserManager>();
            trainings = new List<ITraining>();
        }

        public IReadOnlyList<ITraining> Trainings => trainings;

        /// <summary>
        /// Each factory builds a rider for the user returned at call time and registers the
        /// training before returning it, so its first state change is already observed.
        /// </summary>
        public WarmupTraining CreateWarmUpTraining(SportProfile sport, BikeType bike, string name)
        {
            var training = new WarmupTraining(new FreeRideRider(userManager.GetUser(), sport, bike), name);
            AddTraining(training);

            return training;
        }
        
        public CooldownTraining CreateCoolDownTraining(SportProfile sport, BikeType bike, string name)
        {
            var training = new CooldownTraining(new FreeRideRider(userManager.GetUser(), sport, bike), name);
            AddTraining(training);

            return training;
        }

        public RouteTraining CreateRouteTraining(RouteDetailData route, SportProfile sport, BikeType bike, bool race)
        {
            var rider = new RouteRider(userManager.GetUser(), RouteUtils.TrajectoryForRoute(route), sport, bike);
            var training = new RouteTraining(rider, route, race);
            AddTraining(training);

            return training;
        }

        public RaceTraining CreateOnlineRaceTraining(RouteDetailData route, EventData eventData, SportProfile sport,
            BikeType bike)
        {
            var rider = new RouteRider(userManager.GetUser(), RouteUtils.TrajectoryForRoute(route), sport, bike);
            var training = new RaceTraining(rider, route, eventData);
            AddTraining(training);

            return training;
        }

        public GroupRideTraining CreateGroupRiderTraining(RouteDetailData route, GroupRideData eventData, BikeType bike)
        {
            // Group rides always use the cycling profile; no sport can be passed.
            var rider = new RouteRider(userManager.GetUser(), RouteUtils.TrajectoryForRoute(route), SportProfile.Cycling, bike);
            var training = new GroupRideTraining(rider, route, eventData);
            AddTraining(training);

            return training;
        }

        public WorkoutTraining CreateWorkoutTraining(WorkoutData workout, RouteDetailData route, SportProfile sport,
            BikeType bike)
        {
            var user = userManager.GetUser();
            var trajectory = RouteUtils.TrajectoryForRoute(route);

            // Workout targets are read from each interval's PrimaryValue.
            var training = new WorkoutTraining(new WorkoutRider(user, workout, trajectory, sport, bike),
                s => s.PrimaryValue);
            AddTraining(training);

            return training;
        }


        /// <summary>
        /// Returns the first training of type T, in creation order, that passes match; with no
        /// match it returns default(T), null for reference types.
        /// </summary>
        public T GetTraining<T>(Predicate<T> match = null) where T : ITraining
        {
            foreach (var t in trainings)
            {
                if (t is T traing)
                {
                    if (match == null || match(traing))
                    {
                        return traing;
                    }
                }
            }

            return default(T);
        }

        /// <summary>
        /// Like GetTraining but collects every match, returning an empty list when there are none.
        /// </summary>
        public List<T> GetTrainings<T>(Predicate<T> match = null) where T : ITraining
        {
            var result = new List<T>();
            foreach (var t in trainings)
            {
                if (t is T traing)
                {
                    if (match == null || match(traing))
                    {
                        result.Add(traing);
                    }
                }
            }

            return result;
        }
        
        public void ClearAllTrainings()
        {
            // Iterates from the last index down, so if finishing a training removes it from the
            // list through Training_StateChanged, the entries not yet visited keep their indices.
            for (var i = trainings.Count; i > 0; --i)
            {
                trainings[i - 1].Finish();
            }
        }

        private void AddTraining(ITraining training)
        {
            training.StateChanged += Training_StateChanged;
            trainings.Add(training);
        }

        private bool RemoveTraining(ITraining training)
        {
            var result = trainings.Remove(training);
            if (result)
            {
                // The handler is detached only if the training was in the list, so a repeated
                // removal does nothing.
                training.StateChanged -= Training_StateChanged;
            }

            return result;
        }

        private void Training_StateChanged(ITraining training)
        {
            if (training.IsFinished)
            {
                RemoveTraining(training);
            }

            // Runs on every state change, not only when a training starts.
            CheckRunningTrainingsCount();
        }

        private void CheckRunningTrainingsCount()
        {
            // Two trainings in progress at once are logged and thrown as an exception into the
            // code that raised StateChanged.
            if (trainings.Count(t => t.InProgress) > 1)
            {
                log.Error("More than one running training.");
                throw new Exception("More than one running training.");
            }
        }
    }
}
