/*
 * Event training for races; exposes the event data as OnlineRace and shows the main rider's real
 * name only when the race is external.
 */
using Sydenor.Backend.Event;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training
{
    public class RaceTraining : EventTraining
    {
        public RaceTraining(RouteRider rider, RouteDetailData route, EventData eventData) : base(rider, route, eventData)
        {
            MainRider.UseRealName = OnlineRace.IsExternal();
        }

        public EventData OnlineRace => eventData;
    }
}
