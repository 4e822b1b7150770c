/*
 * Decides the app's network status by combining two periodic checks, both driven from
 * RefreshAsync: the device reachability reported by Unity and HTTP checks against the configured
 * API URL. The first refresh runs a one-off check to leave NotInitialized; later refreshes run the
 * reachability policy when it is due, and the API policy only while the status counts as
 * reachable. Reachability results apply at once, while API results must agree twice in a row in
 * the processingStatuses queue before they move the status between ReachableNotConnected and
 * Connected. Every real change goes through SetNetworkStatus, which publishes a
 * NetworkStatusChangedMessage and clears the pending API results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.NetworkChecking.Model;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.Backend.NetworkChecking
{
    /// <summary>
    /// Represents a class for managing network checking status and firing notify status change
    /// to tha caller of.
    /// 
    /// Network checking state = has an internet connection and can connect backend server.
    /// 
    /// It has to process several internal events and outputs only actually status
    /// of the network to outer world. Network differs to three states: {ReachableNotConnected, NotReachable, Connected}.
    /// 
    /// First state: 'ReachableNotConnected' denotes that the network is reachable, but the server is not.
    /// 
    /// Second state: 'NotReachable' denotes that the network is not reachable.
    /// 
    /// Third state: 'Connected' denotes that network is connected and the server is also reachable.
    /// </summary>
    public class NetworkCheckingManager : EventAggregatorSubscriber, INetworkCheckingManager, IRefreshable
    {
        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Number of consecutive identical API results needed before the status changes; it is also
        /// the most results the queue holds.
        /// </summary>
        private const int ProcessingStatusesToChangeCount = 2;
        /// <summary>
        /// Attempts made per API check run unless AppConfig supplies another count.
        /// </summary>
        private const int DefaultNumberOfApiCheckingAttempts = 1;
        /// <summary>
        /// Regular API check interval; it also caps the failure backoff, so it shares that
        /// backoff's unit.
        /// </summary>
        private const int DefaultApiCheckingInterval = 30;
        private const int DefaultNetworkReachableCheckingInterval = 2;
        /// <summary>
        /// A run is Connected only when at least this percentage of its attempts succeed: with 4
        /// attempts, 3 successes (75) is Connected and 2 (50) is not; with a single attempt, that
        /// one attempt must succeed.
        /// </summary>
        private const double ApiCheckingChangeStatusRatio = 75;
        /// <summary>
        /// Per-attempt HEAD request timeout in milliseconds.
        /// </summary>
        private const int DefaultApiCheckingTimeout = 2000;
        /// <summary>
        /// Shortened delay before the next API check while a status change waits for its confirming
        /// result.
        /// </summary>
        private const int DoubleCheckApiCheckingInterval = 2; // seconds
        /// <summary>
        /// First retry delay after an API check run throws; it doubles on each further failure.
        /// </summary>
        private const int BaseFailApiCheckingInterval = 2; // seconds

        private readonly SchedulePolicyAsync apiCheckingSchedulePolicy;
        private readonly SchedulePolicySync networkReachAbilitySchedulePolicy;
        private readonly int numberOfApiCheckingAttempts;
        private readonly Uri serviceUri;

        private readonly TimeSpan apiCheckingTimeout;
        private readonly int apiCheckingInterval;

        private readonly IApiCheckingService apiCheckingService;
        /// <summary>
        /// Sliding window of the newest API-derived statuses, at most
        /// ProcessingStatusesToChangeCount long and emptied on every status change.
        /// </summary>
        private readonly Queue<NetworkCheckingStatus> processingStatuses;
        private NetworkCheckingStatus status;

        /// <summary>
        /// Check details are logged only when both the logger's debug level and the AppConfig flag
        /// are on.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugNetworkChecking;

        /// <summary>
        /// Current backoff delay, reset to the base value after any successful API run.
        /// </summary>
        private int apiCheckingFailInterval = BaseFailApiCheckingInterval;

        public NetworkCheckingManager() : base(null, true)
        {
            apiCheckingService = IoC.Get<IApiCheckingService>();
            // Starting as NotInitialized is what makes the first RefreshAsync run FirstInitCheck
            // instead of the scheduled checks.
            status = new NetworkCheckingStatus(NetworkCheckingStatusType.NotInitialized);

            processingStatuses = new Queue<NetworkCheckingStatus>(ProcessingStatusesToChangeCount);
            apiCheckingTimeout = TimeSpan.FromMilliseconds(DefaultApiCheckingTimeout);
            numberOfApiCheckingAttempts = AppConfig.NumberOfApiCheckingAttempts(DefaultNumberOfApiCheckingAttempts);
            serviceUri = AppConfig.ApiUrl;
            apiCheckingInterval = AppConfig.ApiCheckingInterval(DefaultApiCheckingInterval);

            var networkReachAbilityCheckingInterval = AppConfig.NetworkReachabilityCheckingInterval(DefaultNetworkReachableCheckingInterval);
            // Both policies only run their callbacks through the RunIfScheduled calls in
            // RefreshAsync, when their intervals have elapsed.
            networkReachAbilitySchedulePolicy = SchedulePolicyFactory.ClockSchedulePolicySync(networkReachAbilityCheckingInterval, NetworkReachabilityChecking);
            apiCheckingSchedulePolicy = SchedulePolicyFactory.ClockSchedulePolicyAsync(apiCheckingInterval, ApiChecking);
        }

        public NetworkCheckingStatus CurrentStatus => status;

        /// <summary>
        /// True when a pending API result disagrees with the current status, i.e. a change has been
        /// seen once but not yet confirmed; for example status Connected with one queued
        /// ReachableNotConnected result.
        /// </summary>
        public bool IsStatusChangeInProgress => processingStatuses.Count > 0 && processingStatuses.Last().Status != status.Status;

        async Task IRefreshable.RefreshAsync()
        {
            if (status.Status == NetworkCheckingStatusType.NotInitialized)
            {
                await FirstInitCheck();
            }
            else
            {
                // Runs first so that the API check below sees any reachability change made in this
                // same refresh.
                networkReachAbilitySchedulePolicy.RunIfScheduled();

                // API requests go out only while status.IsNetworkReachable holds, so a
                // NotReachable status set just above skips them.
                if (status.IsNetworkReachable)
                {
                    await apiCheckingSchedulePolicy.RunIfScheduled(CancellationToken.None);
                }
            }
        }

        /// <summary>
        /// Uses one direct API attempt with no two-result confirmation, so the first status is set
        /// immediately: NotReachable without network, Connected on success, and
        /// ReachableNotConnected on a null result, a failed attempt or an exception, so the manager
        /// always leaves NotInitialized.
        /// </summary>
        private async Task FirstInitCheck()
        {
            NetworkCheckingStatus newStatus;
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                newStatus = new NetworkCheckingStatus(NetworkCheckingStatusType.NotReachable);
            }
            else
            {
                if (Debug)
                {
                    log.Debug("Network is reachable, try to api checking of host: {0}", serviceUri);
                }

                try
                {
                    var result = await apiCheckingService.CheckAsync(serviceUri, apiCheckingTimeout, CancellationToken.None);

                    // A null result is treated like a failed attempt.
                    if (result != null && result.Status == CheckAttemptResultType.Success)
                    {
                        if (Debug)
                        {
                            log.Debug("Api: {0} was reachable with  round trip time: {1}ms", serviceUri, result.RoundtripTime);
                        }

                        newStatus = new NetworkCheckingStatus(NetworkCheckingStatusType.Connected);
                    }
                    else
                    {
                        if (Debug)
                        {
                            log.Debug("Api host: {0} was not reachable successfully. API checking returned result: {1}", serviceUri, result?.Status);
                        }

                        newStatus = new NetworkCheckingStatus(NetworkCheckingStatusType.ReachableNotConnected);
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex, "First init check failed, cause: {0}", ex.Message);
                    newStatus = new NetworkCheckingStatus(NetworkCheckingStatusType.ReachableNotConnected);
                }
            }

            SetNetworkStatus(newStatus);
        }

        /// <summary>
        /// Applies Unity reachability: losing the network forces NotReachable from any status, but
        /// regaining it only lifts NotReachable or NotInitialized to ReachableNotConnected, so a
        /// reachable report never downgrades Connected; for example status Connected with reachable
        /// true leaves the status unchanged.
        /// </summary>
        internal void ProcessNetworkReachability(bool reachable)
        {
            var eventStatusType = reachable ? NetworkCheckingStatusType.ReachableNotConnected : NetworkCheckingStatusType.NotReachable;
            var eventStatus = new NetworkCheckingStatus(eventStatusType);

            if (status.Status == eventStatus.Status)
            {
                return;
            }

            if (eventStatus.Status == NetworkCheckingStatusType.ReachableNotConnected)
            {
                if (status.Status == NetworkCheckingStatusType.NotReachable
                    || status.Status == NetworkCheckingStatusType.NotInitialized)
                {
                    SetNetworkStatus(eventStatus);
                }
            }
            else if (eventStatus.Status == NetworkCheckingStatusType.NotReachable)
            {
                SetNetworkStatus(eventStatus);
            }
        }

        [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
        internal void ProcessApiCheckingResult(CheckApiResult pr)
        {
            if (Debug)
            {
                log.Debug($"Api checking result: [Success: {pr.NumberOfSuccesses}, Fail: {pr.NumberOfFailures}, MinTime: {pr.MinTime}ms, AvgTime: {pr.AvgTime}ms, MaxTime: {pr.MaxTime}ms]");
            }

            NetworkCheckingStatus newStatus = CreateApiCheckingStatus(pr);

            // Dropping the oldest entry before enqueueing keeps only the latest results in the
            // window.
            if (processingStatuses.Count == ProcessingStatusesToChangeCount)
            {
                processingStatuses.Dequeue();
            }

            processingStatuses.Enqueue(newStatus);

            // Trace from Connected: a ReachableNotConnected result gives a queue of one and no
            // change; a second one makes both entries agree, so the status switches and
            // SetNetworkStatus clears the queue. A Connected result in between would break the run
            // and need two more agreeing results.
            if (processingStatuses.Count == ProcessingStatusesToChangeCount
                && processingStatuses.All(p => p.Status == newStatus.Status))
            {
                // When the agreed status already matches the current one, one entry stays queued
                // and equals status, so IsStatusChangeInProgress stays false.
                var eventStatus = processingStatuses.Dequeue();
                if (status.Status != eventStatus.Status)
                {
                    SetNetworkStatus(eventStatus);
                }
            }
        }

        private static NetworkCheckingStatus CreateApiCheckingStatus(CheckApiResult pr)
        {
            // Below the ratio the server counts as unreachable even though the network is up.
            NetworkCheckingStatus newStatus = pr.SuccessRation < ApiCheckingChangeStatusRatio
                                                  ? new NetworkCheckingStatus(NetworkCheckingStatusType.ReachableNotConnected)
                                                  : new NetworkCheckingStatus(NetworkCheckingStatusType.Connected);
            return newStatus;
        }

        /// <summary>
        /// Any Unity reachability other than NotReachable, carrier or local network, counts as
        /// reachable; an exception is logged and reported to the schedule policy as Failed.
        /// </summary>
        private ScheduledActionResult NetworkReachabilityChecking()
        {
            try
            {
                // This function should execute without fail
                // reachable = network is reached
                if (Debug)
                {
                    log.Debug("Network reachability checking result: {0}", Application.internetReachability);
                }

                ProcessNetworkReachability(Application.internetReachability != NetworkReachability.NotReachable);
                return ScheduledActionResultFactory.Successful;
            }
            catch (Exception ex)
            {
                log.Error(ex, "Network reachability checking error: {0}", ex.Message);
                return ScheduledActionResultFactory.Failed;
            }
        }

        /// <summary>
        /// On an exception the next run is rescheduled after the current backoff, which then
        /// doubles up to apiCheckingInterval; with an interval of 30 the delays go 2, 4, 8, 16, 30,
        /// 30.
        /// </summary>
        private async Task<ScheduledActionResult> ApiChecking(CancellationToken ct)
        {
            try
            {
                var result = await ApiCheckingJobAsync(ct);
                apiCheckingFailInterval = BaseFailApiCheckingInterval;
                return result;
            }
            catch (Exception ex)
            {
                log.Error(ex, "Api checking error: {0}", ex.Message);

                // Active waiting
                var actionResult = ScheduledActionResultFactory.FailedWithCustomSchedule(apiCheckingFailInterval);
                apiCheckingFailInterval = Math.Min(apiCheckingFailInterval * 2, apiCheckingInterval);
                return actionResult;
            }
        }

        /// <summary>
        /// Attempts run one after another, each with its own timeout. numberOfApiCheckingAttempts
        /// must be at least 1: with an empty list Min, Max and Average throw, which sends
        /// ApiChecking into its backoff path.
        /// </summary>
        private async Task<ScheduledActionResult> ApiCheckingJobAsync(CancellationToken ct)
        {
            var replies = new List<CheckAttemptResult>();
            for (var i = 0; i < numberOfApiCheckingAttempts; i++)
            {
                replies.Add(await apiCheckingService.CheckAsync(serviceUri, apiCheckingTimeout, ct));
            }

            var pr = new CheckApiResult
                (replies.Count(r => r.Status == CheckAttemptResultType.Success),
                replies.Count(r => r.Status != CheckAttemptResultType.Success),
                replies.Min(r => r.RoundtripTime),
                replies.Max(r => r.RoundtripTime),
                (long)Math.Round(replies.Average(r => r.RoundtripTime)));

            ProcessApiCheckingResult(pr);

            // While a change waits for confirmation the next check comes after the short
            // double-check interval instead of the full interval.
            return IsStatusChangeInProgress
                       ? ScheduledActionResultFactory.SuccessWithCustomSchedule(DoubleCheckApiCheckingInterval)
                       : ScheduledActionResultFactory.Successful;
        }

        private void SetNetworkStatus(NetworkCheckingStatus newStatus)
        {
            // Repeats of the same status type are ignored, so ChangedAt keeps the time of the
            // first change.
            if (status.Status != newStatus.Status)
            {
                status = newStatus;
                log.Info("Network status changed: {0}", status.Status);

                var changedEvent = new NetworkStatusChangedMessage(status);
                // The message is queued for the UI thread, so subscribers receive it after this
                // method returns.
                messenger.BeginPublishOnUIThread(changedEvent);

                // Results gathered before the change are discarded, so the next change needs two
                // fresh agreeing results.
                processingStatuses.Clear();
            }
        }
    }

    /// <summary>
    /// Payload published on each change of status type, carrying the new status with its ChangedAt
    /// time.
    /// </summary>
    public class NetworkStatusChangedMessage
    {
        public NetworkCheckingStatus Status { get; }

        public NetworkStatusChangedMessage(NetworkCheckingStatus status)
        {
            Status = status;
        }
    }
}
