using Sydenor.Backend.Event;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.Logging;
using MPCommon;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.OnlineRace
{
    /// <summary>
    /// Manages current online race in the app.
    /// </summary>
    public class OnlineRaceManager: IDisposable
    {
        
        /// <summary>
        /// NTP server that will be used to synchronize time for online races
        /// </summary>
        private static readonly string NtpServer = Settings.AppConfig.NtpServer;

        /// <summary>
        /// Time span that the time synchronization with a server is valid.
        /// When this time span since synchronization passes a new synchronization will be necessary.
        /// </summary>
        private static readonly TimeSpan SynchronizationValidTimeSpan = TimeSpan.FromMinutes(60);

        private readonly int userId;
        private readonly IEventAggregator messenger;
        private NtpSynchronizer ntpSynchronizer;
        private bool shouldSynchronizeServerTime;

        /// <summary>
        /// Offset from a local time that is added to a local time to get a correct server time.
        /// </summary>
        private TimeSpan serverTimeOffset;

        /// <summary>
        /// Clock time when the time synchronization was done.
        /// </summary>
        private TimeSpan synchronizationClockTime = TimeSpan.MinValue;

        /// <summary>
        /// Date and time in UTC (Universal Time) when the time synchronization was done.
        /// </summary>
        public DateTime SynchronizationDateTimeUtc { get; private set; }
        /// <summary>
        /// True from StartServerTimeSynchronization until StopServerTimeSynchronization clears the
        /// synchronizer.
        /// </summary>
        public bool ServerTimeSynchronizing => ntpSynchronizer != null;
        /// <summary>
        /// MinValue means never synced. A sync at Clock 10:00 stays valid until just before 11:00.
        /// </summary>
        public bool ServerTimeSynchronized => synchronizationClockTime != TimeSpan.MinValue && Clock.Now - synchronizationClockTime < SynchronizationValidTimeSpan;

        /// <summary>
        /// Time span how long a current time synchronization is valid. When this time span passes a new sync time must be done again. 
        /// </summary>
        public TimeSpan ServerTimeSynchronizationExpiresIn => synchronizationClockTime == TimeSpan.MinValue ? TimeSpan.MinValue : synchronizationClockTime + SynchronizationValidTimeSpan - Clock.Now;
        /// <summary>
        /// The argument is true only after a successful sync. It is false on failure or an early
        /// stop.
        /// </summary>
        public event EventHandler<bool> ServerTimeSynchronizationFinished;

        /// <summary>
        /// Synchronized server time for the current game session
        /// </summary>
        public DateTime ServerTimeUtc
        {
            get
            {
                // Only a missing sync throws. An expired sync still yields a value extrapolated
                // from the old offset.
                if (synchronizationClockTime == TimeSpan.MinValue)
                {
                    throw new RaceTimeNotSynchronizedException("Synchronization Clock Time must be done before accessing ServerTimeUtc");
                }
                
                // Server time is the UTC at sync, plus the Clock time elapsed since, plus the
                // offset. For example, a sync at 12:00:00 with offset +2 s, read 30 s later, gives
                // 12:00:32.
                TimeSpan clockTimeOffsetSinceSynced = Clock.Now - synchronizationClockTime;
                return SynchronizationDateTimeUtc + clockTimeOffsetSinceSynced + serverTimeOffset;
            }
        }

        public async Task<List<EventData>> GetRacesFromApi(ApiEventFilter filter, CancellationToken token)
        {
            var memberDataListOperation = new ApiOperationGetEventsList(filter, null);
            var membersData = await memberDataListOperation.SendAsync(token, true);
            

            return membersData;
        }
        public async Task<EventData> GetOnlineRaceDetailFromApi(int raceId, SportProfile sportProfile, CancellationToken token)
        {
            var race = await new ApiOperationGetOnlineRaceDetail(raceId).SendAsync(token, false);

            if (race == null) {
                        return null;
            }
            
            var suitabilityForSport =  race.IsSuitableForSport(sportProfile);


            // A race unsuitable for the sport profile is reported as null, the same as a missing
            // race.
            return suitabilityForSport ? race : null;
        }

        public async Task Register(EventData race, string password, CancellationToken cancellationToken)
        {
            if (race == null) {
                 throw new ArgumentNullException(nameof(race));
            }
            


            var operation = new ApiOperationEventRegister(race.Id, null)
            {
                Password = password
            };
            await operation.SendAsync(cancellationToken, true);
            
            // Checked after the request, so a cancelled caller leaves RacerIds unchanged even if
            // the server accepted the registration.
            cancellationToken.ThrowIfCancellationRequested();
            
            // Prevents a duplicate entry when the same user registers again.
            if (!race.RacerIds.Contains(userId))
            {
                race.RacerIds.Add(userId);
            }
        }
        public async Task Unregister(EventData race, CancellationToken cancellationToken)
        {
            if (race == null) {
                 throw new ArgumentNullException(nameof(race));
            }

            var operation = new ApiOperationEventUnregister(race.Id);
            await operation.SendAsync(cancellationToken, true);
            
            cancellationToken.ThrowIfCancellationRequested();
            race.RacerIds.Remove(userId);
        }
        
        /// <summary>
        /// Starts a task that synchronizes server time. The time server sends the current date and time in UTC
        /// timezone (Universal Time) to the client. The client calculates the
        /// offset between a server and a client time. This offset then be used to calculate correct server time that will be sent to the
        /// game server when reporting status.
        /// Check property ServerTimeSynchronized to see if the synchronization process has been finished.
        /// The synchronization can fail. In this case ServerTimeSynchronized returns false.
        /// </summary>
        public void StartServerTimeSynchronization()
        {
            // Only one synchronizer runs at a time, and a call while one runs does nothing.
            if (ServerTimeSynchronizing)
            {
                return;
            }
            
            ntpSynchronizer = new NtpSynchronizer(NtpServer, true);
            ntpSynchronizer.Finished += (s, offset) =>
            {
                // State changes, the event and the message are all applied on the UI thread.
                Execute.BeginOnUIThread(() =>
                {
                    // MaxValue signals failure. Any earlier sync state stays as it was.
                    if (offset == TimeSpan.MaxValue)
                    {
                        StopServerTimeSynchronization(false);
                        return;
                    }
                    
                    // Clock time and UTC are captured together, because ServerTimeUtc extrapolates
                    // from this pair.
                    synchronizationClockTime = Clock.Now;
                    SynchronizationDateTimeUtc = DateTime.UtcNow;
                    serverTimeOffset = offset;
                    StopServerTimeSynchronization(true);
                });
            };

            ntpSynchronizer.Start();
        }

        public void StopServerTimeSynchronization()
        {
            StopServerTimeSynchronization(false);
        }
        Task syncTimeTask;
        readonly ManualResetEvent waitHandle = new ManualResetEvent(false);

        /// <summary>
        /// Synchronizes server time for the current game instance.
        /// The server time must be synchronized before race will start.
        /// We always use a server time not the local time, so that critical race things are always according to 
        /// server-corrected a time.
        /// </summary>
        public async Task SynchronizeServerTimeAsync()
        {
            if (ServerTimeSynchronized)
                return;
            
            // A concurrent caller awaits the same task instead of starting another sync.
            if (syncTimeTask != null)
            {
                await syncTimeTask;
                return;
            }
                
            // Reset before starting, so a Set left from an earlier sync cannot release the wait at
            // once.
            waitHandle.Reset();
            StartServerTimeSynchronization();

            // WaitOne blocks a thread-pool thread until StopServerTimeSynchronization sets the
            // handle, on success or failure. The method returns either way, so check
            // ServerTimeSynchronized afterwards.
            syncTimeTask = Task.Run(() => waitHandle.WaitOne());
            await syncTimeTask;
            syncTimeTask = null;
        }

        public void Dispose()
        {
            messenger.Unsubscribe(this);
            // If a sync is running, this also sets waitHandle and releases a pending
            // SynchronizeServerTimeAsync.
            StopServerTimeSynchronization(false);
        }

        public double GetServerTimeSince(DateTime time)
        {
            // Throws before the first sync. DateTime subtraction ignores Kind, so time must be
            // UTC. The result is positive when time lies in the past.
            return (ServerTimeUtc - time).TotalSeconds;
        }
        #region Task

        private void StopServerTimeSynchronization(bool success)
        {
            // With no sync running nothing happens: no event is raised and waitHandle is not set.
            if (!ServerTimeSynchronizing)
            {
                return;
            }
            
            ntpSynchronizer.Stop();
            ntpSynchronizer = null;
                
            ServerTimeSynchronizationFinished?.Invoke(this, success);

            if (success)
            {
                messenger.PublishOnCurrentThread(new ServerTimeSynchronizedMessage(serverTimeOffset));
            }
            
            // Set last, so awaiting callers resume only after state, event and message are in
            // place.
            waitHandle.Set();
        }

        #endregion

        /// <summary>
        /// Constructor that sets user for this race manager.
        /// </summary>
        public OnlineRaceManager(int userId)
        {
            this.userId = userId;
            // IEventAggregator must be registered in IoC before construction.
            this.messenger = IoC.Get<IEventAggregator>();
        }
    }
}
