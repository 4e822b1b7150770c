/*
 * API race states; these values are one lower than OnlineRaceStatus's.
 */
namespace Sydenor.Backend.OnlineRace
{
    public enum ApiOnlineRaceStatus
    {
        Planned = 0,
        Entering = 1,
        Running = 2,
        Finished = 3,
        Active = 4,
    }
}
