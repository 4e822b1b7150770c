/*
 * Declares how trainings are created and tracked. Separate factories build warm-up, cool-down,
 * route, online race and group ride trainings from the sport, the bike, route data and event or
 * group ride data. Created trainings are exposed read-only, can be looked up by type with an
 * optional predicate, and can all be cleared at once.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Training
{
    public interface ITrainingManager
    {
        IReadOnlyList<BaseTraining> Trainings { get; }

        WarmupTraining CreateWarmUpTraining(SportProfile sport, string name);
        CooldownTraining CreateCoolDownTraining(SportProfile sport, string name);
        RouteTraining CreateRouteTraining(RouteDetailData routeData, SportProfile sport, BikeType bike,bool race);
        RaceTraining CreateOnlineRaceTraining(RouteDetailData routeData, EventData onlineRaceData, SportProfile sport, BikeType bike);
        GroupRideTraining CreateGroupRiderTraining(RouteDetailData routeData, GroupRideData groupRide, BikeType bike);

        T GetTraining<T>(Predicate<T> match = null) where T : BaseTraining;
        List<T> GetTrainings<T>(Predicate<T> match = null) where T : BaseTraining;

        void ClearAllTrainings();
    }
}
