/*
 * Route training tied to a scheduled event. It will not start until server time has been
 * synchronized. Once started, it records how many seconds after the event's scheduled start the
 * ride began, and it hands that offset to every rider, including riders added later. Multi-lap
 * events put all riders into lap mode during construction, and created activities carry the event
 * id. The base constructor is always called with race set to true.
 */
using System;
using Caliburn.Micro;
using AiUnity.Common.Extensions;
using AiUnity.NLog.Core;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using PeldaRia.Logging;

namespace Sydenor.Backend.Training
{
    public abstract class EventTraining : RouteTraining
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Seconds between the event's scheduled start and the actual start in server time;
        /// positive when starting late. It stays 0 until Start succeeds.
        /// </summary>
        private double StartTimeOffset { get; set; }

        protected readonly EventData eventData;
        private readonly EventManager eventManager;

        protected EventTraining(RouteRider rider, RouteDetailData route, EventData eventData) : base(rider, route, true)
        {
            this.eventData = eventData ?? throw new ArgumentNullException(nameof(eventData));

            if (eventData.IsMultiLap)
            {
                SetMultiLap(eventData.Laps);
            }
            
            eventManager = IoC.Get<EventManager>();
        }

        /// <summary>
        /// Time on the event clock, e.g. starting 30 s late with Time at 10 gives 40; an early
        /// start is clamped at 0, and the value is 0 while IsPrepared is true.
        /// </summary>
        public double EventTime => IsPrepared ? 0 : Math.Max(0, StartTimeOffset + Time);
        

        public override bool Start()
        {
            // wait for NTP sync before starting
            if (eventManager.SynchronizationDateTimeUtc == DateTime.MinValue)
            {
                log.Once(this)?.Error("Cannot start training without NTP sync, trying to synchronize");
                eventManager.StartServerTimeSynchronization();
                // Returning false leaves the training unstarted, so the caller has to call Start
                // again after synchronization completes.
                return false;
            }

            var result = base.Start();
            if (result)
            {
                // Server time is used so the offset is measured on the same clock as the event's
                // scheduled start.
                StartTimeUtc = eventManager.ServerTimeUtc;
                StartTimeOffset = (StartTimeUtc - eventData.StartTimeUtc).TotalSeconds;
                foreach (var rider in AllRiders)
                {
                    rider.StartTimeOffset = StartTimeOffset;
                }
            }

            return result;
        }

        protected override void AddRider(IRouteRider rider)
        {
            base.AddRider(rider);
            // Riders joining after Start get the current offset; riders added before Start get 0,
            // which Start's loop then overwrites.
            rider.StartTimeOffset = StartTimeOffset;
        }

        public override ActivityData CreateActivity()
        {
            var activity = base.CreateActivity();
            if (activity == null)
            {
                return null;
            }
            
            activity.EventId = eventData.Id;

            return activity;
        }
    }
}
