/*
 * Builds the query filter for the dashboard event list from the chosen list tab and the user's
 * sport profile. CreateFilterFor starts from a filter capped at DefaultLimit, takes its status
 * from RaceListFilterToRaceStatus, and then adds user-involvement and sport flags.
 */
using Sydenor.Backend.Event;
using Sydenor.Backend.User.Settings;

namespace Sydenor.UI.Dashboard.Event
{
    public static class ApiOnlineRaceStatusHelper
    {
        public const int DefaultLimit = 100;

        public static ApiEventFilter CreateFilterFor(EventsListFilter filterType, SportProfile sportProfile)
        {
            ApiEventFilter r = new ApiEventFilter(DefaultLimit) { Status = RaceListFilterToRaceStatus(filterType) };
            
            // The My tab sends no status, so instead it narrows the query to unfinished events the
            // user is involved in.
            if (filterType == EventsListFilter.My)
            {
                r.UserInvolved = true;
                r.Finished = false;
            }

            // Profiles other than Cycling and Running set neither suitability flag.
            switch (sportProfile)
            {
                case SportProfile.Cycling:
                    r.SuitableForCycling = true;
                    break;
                case SportProfile.Running:
                    r.SuitableForRunning = true;
                    break;
            }

            return r;
        }

        public static ApiEventStatus? RaceListFilterToRaceStatus(EventsListFilter filterType)
        {
            switch (filterType)
            {
                case EventsListFilter.Current:
                    return ApiEventStatus.Active;
                case EventsListFilter.My:
                    // won't impact query
                    return null;
                case EventsListFilter.Upcoming:
                    return ApiEventStatus.Planned;
            }

            return null;
        }
    }
}
