/*
 * Carries the inputs for opening the training screen in one of six modes: race, group ride, time
 * trial, free training, spectating or workout. The constructor and every setter are private, so
 * instances come only from the static factories below, and their properties cannot be reassigned
 * afterwards. Each factory fills only the properties its mode uses and leaves the rest null or
 * false.
 */
using System.Collections.Generic;
using Sydenor.Backend.Activity;
using Sydenor.Backend.AR;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Workout;
using PeldaRia.AR;

namespace Sydenor.UI.Training
{
    public class TrainingScreenSettings
    {
        public RouteDetailData Route { get; private set; }

        public ARData ArData { get; private set; }

        public MultiplayerServerInfo MultiplayerServerInfo { get; private set; }
        
        public EventData EventData { get; private set; }
        
        public GroupRideData GroupRide { get; private set; }

        public bool RaceMode { get; private set; }
        
        public List<RouteSplitResultData> SplitResults { get; private set; }

        public Dictionary<VirtualPartnerData, ActivityApiData> VirtualPartners { get; private set; }

        public WorkoutData Workout { get; private set; }

        private TrainingScreenSettings()
        {

        }

        /// <summary>
        /// Race, group ride and time trial all set RaceMode true. The race and group-ride factories
        /// differ only in filling EventData or GroupRide.
        /// </summary>
        public static TrainingScreenSettings CreateRace(RouteDetailData route, ARData ar, MultiplayerServerInfo serverInfo, EventData race)
        {
            return new TrainingScreenSettings() { Route = route, ArData = ar, MultiplayerServerInfo = serverInfo, EventData = race, RaceMode = true };
        }

        public static TrainingScreenSettings CreateGroupRide(RouteDetailData route, ARData ar, MultiplayerServerInfo serverInfo, GroupRideData ride)
        {
            return new TrainingScreenSettings() { Route = route, ArData = ar, MultiplayerServerInfo = serverInfo, GroupRide = ride, RaceMode = true };
        }

        /// <summary>
        /// Time trial is the only mode that carries SplitResults, and it carries no EventData.
        /// </summary>
        public static TrainingScreenSettings CreateTimeTrial(RouteDetailData route, ARData ar, MultiplayerServerInfo serverInfo, List<RouteSplitResultData> results, Dictionary<VirtualPartnerData, ActivityApiData> partners)
        {
            return new TrainingScreenSettings() { Route = route, ArData = ar, MultiplayerServerInfo = serverInfo, RaceMode = true, SplitResults = results, VirtualPartners = partners };
        }

        /// <summary>
        /// RaceMode false is stated explicitly here. The spectator and workout factories leave it
        /// at its default, which is also false.
        /// </summary>
        public static TrainingScreenSettings CreateTraining(RouteDetailData route, ARData ar, MultiplayerServerInfo serverInfo, Dictionary<VirtualPartnerData, ActivityApiData> partners)
        {
            return new TrainingScreenSettings() { Route = route, ArData = ar, MultiplayerServerInfo = serverInfo, RaceMode = false, VirtualPartners = partners };
        }

        /// <summary>
        /// Spectating carries EventData like a race, but RaceMode stays false.
        /// </summary>
        public static TrainingScreenSettings CreateSpectator(RouteDetailData route, ARData ar, MultiplayerServerInfo serverInfo, EventData eventData)
        {
            return new TrainingScreenSettings() { Route = route, ArData = ar, MultiplayerServerInfo = serverInfo, EventData = eventData };
        }

        /// <summary>
        /// A workout takes no server info, so MultiplayerServerInfo stays null, along with the
        /// event, partner and split data.
        /// </summary>
        public static TrainingScreenSettings CreateWorkout(WorkoutData workout, RouteDetailData route, ARData ar)
        {
            return new TrainingScreenSettings() { Workout = workout, Route = route, ArData = ar };
        }
    }
}
