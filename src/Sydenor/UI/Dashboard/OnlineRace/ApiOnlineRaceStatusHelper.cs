/*
 * Builds the event filter used to load the online race list from the selected list tab and sport
 * profile. The tab sets the status: Current maps to Active, Upcoming maps to Planned, and anything
 * else leaves it null. The My tab also limits the list to unfinished events the user takes part
 * in. The sport profile sets the matching suitability flag.
 */
namespace Sydenor.UI.Dashboard.OnlineRace
{
    using Sydenor.Backend.Event;
    using Sydenor.Backend.OnlineRace;
    using Sydenor.Backend.User.Settings;

    public static class ApiOnlineRaceStatusHelper
    {
        /// <summary>
        /// Page size passed to every filter built here.
        /// </summary>
        public const int DefaultLimit = 100;

        public static ApiEventFilter CreateFilterFor(OnlineRacesListFilter filterType, SportProfile sportProfile)
        {
            var modelFilter = new ApiEventFilter(DefaultLimit)
            {
                Status = RaceListFilterToRaceStatus(filterType),
            };

            // My has no status of its own, so these two flags are what narrow the list to the
            // user's own races.
            if(filterType == OnlineRacesListFilter.My)
            {
                modelFilter.UserInvolved = true;
                modelFilter.Finished = false;
            }

            // Profiles other than Cycling and Running set neither suitability flag.
            switch(sportProfile)
            {
                case SportProfile.Cycling:
                    modelFilter.SuitableForCycling = true;
                    break;
                case SportProfile.Running:
                    modelFilter.SuitableForRunning = true;
                    break;
            }

            return modelFilter;
        }

        public static ApiEventStatus? RaceListFilterToRaceStatus(OnlineRacesListFilter filterType)
        {
            switch(filterType)
            {
                case OnlineRacesListFilter.Current: return ApiEventStatus.Active;
                case OnlineRacesListFilter.My: return null;
                case OnlineRacesListFilter.Upcoming: return ApiEventStatus.Planned;
                default:
                    return null;
            }
        }
    }
}
