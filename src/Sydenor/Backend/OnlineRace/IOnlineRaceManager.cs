/*
 * Declares the contract for online races: a cached list of races that can be refreshed from the
 * API, fetching one race's detail, registering with an optional password, and unregistering. It
 * also covers keeping a synchronized server clock, with explicit start and stop calls, a one-off
 * async sync, an expiry interval and a completion event carrying a bool.
 */
using Sydenor.Backend.Event;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.OnlineRace
{
    public interface IOnlineRaceManager
    {
        SportProfile ActiveSportProfile { get; set; }

        IReadOnlyList<EventData> OnlineRaces { get; }

        DateTime LastRefreshed { get; }

        bool ServerTimeSynchronizing { get; }

        bool ServerTimeSynchronized { get; }

        DateTime ServerTimeUtc { get; }

        TimeSpan ServerTimeSynchronizationExpiresIn { get; }

        event EventHandler<bool> ServerTimeSynchronizationFinished;

        EventData GetOnlineRace(int id);

        Task<bool> RefreshOnlineRacesFromApi();

        /// <summary>
        /// Unlike GetOnlineRace, which takes only an id, this is asynchronous and accepts a
        /// cancellation token.
        /// </summary>
        Task<EventData> GetOnlineRaceDetailFromApi(int raceId, CancellationToken token);

        Task Register(CancellationToken cancellationToken, int raceId, string password);

        Task Unregister(CancellationToken cancellationToken, int raceId);

        void StartServerTimeSynchronization();

        void StopServerTimeSynchronization();

        Task SynchronizeServerTimeAsync();

        /// <summary>
        /// Returns a double rather than a TimeSpan, so implementations decide the unit.
        /// </summary>
        double GetServerTimeSince(DateTime time);
    }
}
