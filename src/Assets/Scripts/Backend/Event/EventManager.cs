/*
 * Fronts the event API calls and keeps an NTP-based estimate of server time. Register and
 * Unregister send a request and then mirror the result in the event's RacerIds. Time
 * synchronization runs an NtpSynchronizer whose Finished callback is marshalled to the UI thread.
 * StopServerTimeSynchronization(bool) is the single exit: it clears the synchronizer, raises
 * ServerTimeSynchronizationFinished, publishes ServerTimeSynchronizedMessage on success and sets
 * waitHandle, which SynchronizeServerTimeAsync waits on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Mapbox.MinimalJson;
using Sydenor.Backend.Api;
using Sydenor.Backend.User.Settings;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.Backend.Event {
    public class EventManager : EventAggregatorSubscriber {
        
        private static readonly string NtpServer = Settings.AppConfig.NtpServer;
        private static readonly TimeSpan SynchronizationValidTimeSpan = TimeSpan.FromMinutes(60);

        private readonly int userId;
        private MPCommon.NtpSynchronizer ntpSynchronizer;
        private TimeSpan serverTimeOffset;
        private Task syncTimeTask;
        /// <summary>
        /// Clock reading taken at the last successful sync. TimeSpan.MinValue means time has never
        /// been synchronized.
        /// </summary>
        private TimeSpan synchronizationClockTime = TimeSpan.MinValue;
        private readonly ManualResetEvent waitHandle = new ManualResetEvent(false);
        public event EventHandler<bool> ServerTimeSynchronizationFinished;

        public EventManager(int userId) : base(null, subscribeNow: true) {
            this.userId = userId;
        }

        public async Task<List<EventData>> GetEventsFromApi(ApiEventFilter filter, CancellationToken token) {
            return await new ApiOperationGetEventsList(filter).SendAsync(token, true);
        }

        public DateTime SynchronizationDateTimeUtc { get; private set; }

        public bool ServerTimeSynchronizing => ntpSynchronizer != null;

        /// <summary>
        /// True only after a successful sync, and only while less than 60 minutes of Clock time
        /// have passed since it.
        /// </summary>
        public bool ServerTimeSynchronized => synchronizationClockTime != TimeSpan.MinValue && Clock.Now - synchronizationClockTime < SynchronizationValidTimeSpan;

        /// <summary>
        /// Returns MinValue if time has never been synchronized, and goes negative once the sync
        /// has expired.
        /// </summary>
        public TimeSpan ServerTimeSynchronizationExpiresIn {
            get {
                if (synchronizationClockTime == TimeSpan.MinValue) {
                    return TimeSpan.MinValue;
                }
                return synchronizationClockTime + SynchronizationValidTimeSpan - Clock.Now;
            }
        }

        /// <summary>
        /// Keeps returning a value after expiry; it throws only when no sync has ever succeeded.
        /// Example: UTC time T and an offset of +2 s are recorded at Clock 100 s. At Clock 160 s
        /// this returns T + 60 s + 2 s.
        /// </summary>
        public DateTime ServerTimeUtc {
            get {
                if (synchronizationClockTime == TimeSpan.MinValue) {
                    throw new RaceTimeNotSynchronizedException("Synchronization Clock Time must be done before accessing ServerTimeUtc");
                }
                var time = Clock.Now - synchronizationClockTime;
                return SynchronizationDateTimeUtc + time + serverTimeOffset;
            }
        }

        /// <summary>
        /// Returns null both when the API gives no event and when the event does not suit the given
        /// sport profile.
        /// </summary>
        public async Task<EventData> GetOnlineRaceDetailFromApi(int raceId, SportProfile sportProfile, CancellationToken token) {
            var eventData = await new ApiOperationGetOnlineRaceDetail(raceId).SendAsync(token, false);
            if (eventData == null) {
                return null;
            }
            return eventData.IsSuitableForSport(sportProfile) ? eventData : null;
        }

        public async Task<GroupRideData> GetGroupRideDetailFromApi(int groupRideId, CancellationToken token) {
            var eventData = await new ApiOperationGetGroupRideDetail(groupRideId).SendAsync(token, false);
            if (eventData == null) {
                return null;
            }
            return eventData;
        }

        /// <summary>
        /// RacerIds is updated locally only after the request completes and cancellation is
        /// checked. The Contains check keeps the user id from being added twice.
        /// </summary>
        public async Task Register(EventData race, string password, CancellationToken cancellationToken) {
            if (race == null) {
                throw new ArgumentNullException(nameof(race));
            }
            await new ApiOperationEventRegister(race.Id) { Password = password }.SendAsync(cancellationToken, true);
            cancellationToken.ThrowIfCancellationRequested();
            if (!race.RacerIds.Contains(userId)) {
                race.RacerIds.Add(userId);
            }
        }

        public async Task Unregister(EventData eventData, CancellationToken cancellationToken) {
            if (eventData == null) {
                throw new ArgumentNullException(nameof(eventData));
            }
            await new ApiOperationEventUnregister(eventData.Id).SendAsync(cancellationToken, true);
            cancellationToken.ThrowIfCancellationRequested();
            eventData.RacerIds.Remove(userId);
        }

        /// <summary>
        /// Does nothing while a sync is in progress. An offset of TimeSpan.MaxValue is treated as
        /// failure. Otherwise the Clock reading, UtcNow and the offset are stored together so
        /// ServerTimeUtc can extrapolate from them.
        /// </summary>
        public void StartServerTimeSynchronization() {
            if (ServerTimeSynchronizing) {
                return;
            }
            ntpSynchronizer = new MPCommon.NtpSynchronizer(NtpServer, isAsync: true);
            ntpSynchronizer.Finished += (s, offset) => Execute.BeginOnUIThread(() => {
                if (offset == TimeSpan.MaxValue) {
                    StopServerTimeSynchronization(success: false);
                    return;
                }
                synchronizationClockTime = Clock.Now;
                SynchronizationDateTimeUtc = DateTime.UtcNow;
                serverTimeOffset = offset;
                StopServerTimeSynchronization(success: true);
            });
            ntpSynchronizer.Start();
        }
        
        public void StopServerTimeSynchronization() {
            StopServerTimeSynchronization(success: false);
        }

        /// <summary>
        /// Concurrent callers share syncTimeTask. The handle is reset before starting so that a Set
        /// from an earlier run cannot release this wait early. WaitOne runs on a pool thread so the
        /// caller's thread is not blocked. A failed sync also completes the task, so callers must
        /// check ServerTimeSynchronized afterwards.
        /// </summary>
        public async Task SynchronizeServerTimeAsync() {
            if (ServerTimeSynchronized) {
                return;
            }

            if (syncTimeTask != null) {
                await syncTimeTask;
                return;
            }

            waitHandle.Reset();
            StartServerTimeSynchronization();
            syncTimeTask = Task.Run(() => waitHandle.WaitOne());
            await syncTimeTask;
            syncTimeTask = null;
        }
        
        /// <summary>
        /// Stopping here also sets waitHandle, so any pending SynchronizeServerTimeAsync call
        /// completes.
        /// </summary>
        protected override void DoDisposeManaged() {
            StopServerTimeSynchronization(success: false);
            base.DoDisposeManaged();
        }
        
        
        /// <summary>
        /// Returns at once if no synchronizer is running, so the finished event fires and the
        /// handle is set at most once per run.
        /// </summary>
        private void StopServerTimeSynchronization(bool success) {
            if (!ServerTimeSynchronizing) {
                return;
            }
           
            ntpSynchronizer.Stop();
            ntpSynchronizer = null; 
            ServerTimeSynchronizationFinished?.Invoke(this, success);

            if (success) {
                messenger.PublishOnCurrentThread(new ServerTimeSynchronizedMessage(serverTimeOffset));
            }

            waitHandle.Set();
        }

        /// <summary>
        /// Throws via ServerTimeUtc if no sync has ever succeeded. The result is positive when the
        /// given time is earlier than the current server time.
        /// </summary>
        public double GetServerTimeSince(DateTime time) {
            return (ServerTimeUtc - time).TotalSeconds;
        }
    }
}
