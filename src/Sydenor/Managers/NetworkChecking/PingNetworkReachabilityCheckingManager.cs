/*
 * Tracks whether the app can reach its API host by combining the engine's internet reachability
 * flag with pings to that host. It publishes a message whenever the status changes. Init sets the
 * first status. After that, each RefreshAsync runs the reachability check when its schedule is
 * due, and on non-mobile builds with the network reachable it also runs the ping check. Each ping
 * round votes Connected or ReachableNotConnected into a two-slot queue, and only two matching
 * votes in a row change the status. Every change goes through SetNetworkStatus, which also clears
 * pending votes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.NetworkChecking.Model;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using PeldaRia;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.Backend.NetworkChecking
{
    public class PingNetworkReachabilityCheckingManager : EventAggregatorSubscriber, INetworkCheckingManager, IRefreshable
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// This is the number of consecutive matching ping verdicts needed before the status
        /// changes. It is also the capacity of processingStatuses.
        /// </summary>
        private const int ProcessingStatusesToChangeCount = 2;
        private const int DefaultNumberOfPingAttempts = 4;
        private const int DefaultPingCheckingInterval = 4;
        private const int DefaultNetworkReachableCheckingInterval = 2;
        /// <summary>
        /// This is a success percentage compared against PingResult.SuccessRation. A round at or
        /// above it counts as Connected.
        /// </summary>
        private const double PingChangeStatusRatio = 75;
        private const int InitPingTimeout = 200;
        private const int PingTimeout = 200;
        private const int DoubleCheckPingCheckingInterval = 2;

        private readonly SchedulePolicyAsync pingCheckingSchedulePolicy;
        private readonly SchedulePolicySync networkReachAbilitySchedulePolicy;

        private readonly int numberOfPingAttempts;
        private readonly Ping pingClient;
        private readonly string pingHost;

        /// <summary>
        /// Holds the most recent ping verdicts, oldest first, holding at most
        /// ProcessingStatusesToChangeCount entries.
        /// </summary>
        private readonly Queue<NetworkCheckingStatus> processingStatuses;

        private NetworkCheckingStatus status;
        public NetworkCheckingStatus CurrentStatus => status;

        /// <summary>
        /// True when the newest pending verdict disagrees with the current status. PingChecking
        /// uses this to recheck sooner.
        /// </summary>
        public bool IsStatusChangeInProgress => processingStatuses.Count > 0 && processingStatuses.Last().Status != status.Status;

        public PingNetworkReachabilityCheckingManager() : base(null, true)
        {
            status = new NetworkCheckingStatus(NetworkCheckingStatusType.NotInitialized);
            processingStatuses = new Queue<NetworkCheckingStatus>(ProcessingStatusesToChangeCount);

            // No Ping client is created on Android. Init and ProcessNetworkReachability take a
            // path there that never pings.
            if (!BuildConfig.IsAndroid)
            {
                pingClient = new Ping();
            }

            numberOfPingAttempts = AppConfig.NumberOfPingAttempts(DefaultNumberOfPingAttempts);
            pingHost = AppConfig.ApiUrl.Host;
            var pingInterval = AppConfig.PingCheckingInterval(DefaultPingCheckingInterval);
            var reachabilityInterval = AppConfig.NetworkReachabilityCheckingInterval(DefaultNetworkReachableCheckingInterval);
            networkReachAbilitySchedulePolicy = SchedulePolicyFactory.ClockSchedulePolicySync(reachabilityInterval, NetworkReachabilityChecking);

            if (!BuildConfig.IsAndroid)
            {
                pingCheckingSchedulePolicy = SchedulePolicyFactory.ClockSchedulePolicyAsync(pingInterval, PingChecking);
            }
        }

        async Task IRefreshable.RefreshAsync()
        {
            // The reachability check runs on every platform. The return below leaves mobile builds
            // with reachability as their only signal.
            networkReachAbilitySchedulePolicy.RunIfScheduled();

            if (BuildConfig.IsAndroid || BuildConfig.IsIOs || BuildConfig.IsTvOs)
            {
                return;
            }

            // Run ping checking post network reach ability checking in execution on main thread as it would also occur
            // if we use CancellationTokenSource. Cancellation token is propagated to ping checking task and cannot run loop again.
            // Synchronous check helps us be sure that we do not have collided tasks.
            if (status.IsNetworkReachable)
            {
                // Ping checking runs only after the synchronous reachability step, and only when
                // the current status reports the network reachable.
                await pingCheckingSchedulePolicy.RunIfScheduled(CancellationToken.None);
            }
        }

        public async Task Init()
        {
            // This only acts while the status is still NotInitialized, so later calls leave the
            // status untouched.
            if (status.Status == NetworkCheckingStatusType.NotInitialized)
            {
                NetworkCheckingStatus newStatus;

                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    newStatus = new NetworkCheckingStatus(NetworkCheckingStatusType.NotReachable);
                }
                else if (BuildConfig.IsAndroid || BuildConfig.IsIOs || BuildConfig.IsTvOs)
                {
                    newStatus = new NetworkCheckingStatus(NetworkCheckingStatusType.Connected);
                }
                else
                {
                    log.Debug("Network is reachable, try to ping API host: {0}", pingHost);

                    // Sends a single ping with the 200 ms init timeout. Any reply other than
                    // Success, including a null one, yields ReachableNotConnected.
                    var reply = await pingClient.SendPingAsync(pingHost, InitPingTimeout);

                    if (reply != null && reply.Status == IPStatus.Success)
                    {
                        log.Debug("Api host: {0} was pinged successfully with ping time: {1}ms", pingHost, reply.RoundtripTime);
                        newStatus = new NetworkCheckingStatus(NetworkCheckingStatusType.Connected);
                    }
                    else
                    {
                        log.Debug("Api host: {0} was not pinged successfully. Ping return with result: {1}", pingHost, reply?.Status);
                        newStatus = new NetworkCheckingStatus(NetworkCheckingStatusType.ReachableNotConnected);
                    }
                }

                SetNetworkStatus(newStatus);
            }
        }

        internal void ProcessNetworkReachability(bool reachable)
        {
            NetworkCheckingStatus newStatus;

            // On mobile builds, reachability maps directly to Connected or NotReachable.
            // Elsewhere, reachable only means ReachableNotConnected, because pings decide
            // Connected.
            if (BuildConfig.IsAndroid || BuildConfig.IsIOs || BuildConfig.IsTvOs)
            {
                newStatus = new NetworkCheckingStatus(reachable ? NetworkCheckingStatusType.Connected : NetworkCheckingStatusType.NotReachable);
            }
            else
            {
                newStatus = new NetworkCheckingStatus(reachable ? NetworkCheckingStatusType.ReachableNotConnected : NetworkCheckingStatusType.NotReachable);
            }

            if (status.Status == newStatus.Status)
            {
                return;
            }

            // Reachable is applied only when the current status is ordered at or below
            // ReachableNotConnected in the enum. Any status ordered above it is kept, so a
            // reachability tick does not undo a ping verdict.
            if (newStatus.Status == NetworkCheckingStatusType.ReachableNotConnected &&
                status.Status <= NetworkCheckingStatusType.ReachableNotConnected)
            {
                // If internet is reachable, do not set internet status even if application has passed PING checking before.
                // Checking Ping is more precise internet checking but takes overheads.

                SetNetworkStatus(newStatus);
                return;
            }

            // Losing reachability always overrides the current status, whatever ping checking
            // reported before.
            if (newStatus.Status == NetworkCheckingStatusType.NotReachable)
            {
                // If application could not pass ping checking before we need switch to go to offline mode when lost
                // internet reachability.

                SetNetworkStatus(newStatus);
            }
        }

        internal void ProcessPingResult(PingResult pr)
        {
            log.Debug("Ping result: [Success: {0}, Fail: {1}, MinTime: {2}ms, AvgTime: {3}ms, MaxTime: {4}ms]",
                pr.NumberOfSuccesses, pr.NumberOfFailures, pr.MinTime, pr.AvgTime, pr.MaxTime);

            var newStatus = CreatePingStatus(pr);

            // Drops the oldest verdict so the queue keeps only the last two.
            if (processingStatuses.Count == ProcessingStatusesToChangeCount)
            {
                processingStatuses.Dequeue();
            }

            processingStatuses.Enqueue(newStatus);

            // For example, if the status is Connected and two rounds in a row score 50%, the
            // second round finds two ReachableNotConnected entries and switches the status. A
            // mixed pair changes nothing.
            if (processingStatuses.Count == ProcessingStatusesToChangeCount && processingStatuses.All(p => p.Status == newStatus.Status))
            {
                // Both entries hold the same status, so either one can serve as the new status.
                // SetNetworkStatus then empties the queue.
                var nextStatus = processingStatuses.Dequeue();

                if (status.Status != nextStatus.Status)
                {
                    SetNetworkStatus(nextStatus);
                }
            }
        }

        static NetworkCheckingStatus CreatePingStatus(PingResult pr)
        {
            return pr.SuccessRation < PingChangeStatusRatio
                ? new NetworkCheckingStatus(NetworkCheckingStatusType.ReachableNotConnected)
                : new NetworkCheckingStatus(NetworkCheckingStatusType.Connected);
        }

        /// <summary>
        /// Runs on the reachability schedule. Any exception is logged and reported as Failed, so it
        /// does not escape into the scheduler.
        /// </summary>
        ScheduledActionResult NetworkReachabilityChecking()
        {
            try
            {
                log.Debug("Network reachability checking result: {0}", Application.internetReachability);
                ProcessNetworkReachability(Application.internetReachability != NetworkReachability.NotReachable);
                return ScheduledActionResultFactory.Successful;
            }
            catch (Exception e)
            {
                log.Error(e, "Network reachability checking error: {0}", e.Message);
                return ScheduledActionResultFactory.Failed;
            }
        }

        async Task<ScheduledActionResult> PingChecking(CancellationToken ct)
        {
            try
            {
                var replies = new List<PingReply>();

                // Pings are sent one after another, each awaited with the 200 ms timeout. A round
                // therefore takes roughly numberOfPingAttempts times that, at worst.
                for (var i = 0; i < numberOfPingAttempts; i++)
                {
                    replies.Add(await pingClient.SendPingAsync(pingHost, PingTimeout));
                }

                // For example, four successful replies of 10, 20, 30 and 41 ms give min 10, max
                // 41, and an average of 25.25 rounded to 25. If there are zero attempts, Min
                // throws on the empty list, and the catch below returns Failed.
                var pr = new PingResult(replies.Count(r => r.Status == IPStatus.Success),
                    replies.Count(r => r.Status != IPStatus.Success),
                    replies.Min(r => r.RoundtripTime),
                    replies.Max(r => r.RoundtripTime),
                    (long)Math.Round(replies.Average(r => r.RoundtripTime)));

                ProcessPingResult(pr);

                // While a status change is pending, the next round is scheduled after
                // DoubleCheckPingCheckingInterval instead of the normal interval, so the
                // confirming vote arrives sooner.
                return IsStatusChangeInProgress
                    ? ScheduledActionResultFactory.SuccessWithCustomSchedule(DoubleCheckPingCheckingInterval)
                    : ScheduledActionResultFactory.Successful;
            }
            catch (Exception e)
            {
                log.Error(e, "Ping checking error: {0}", e.Message);
                return ScheduledActionResultFactory.Failed;
            }
        }

        void SetNetworkStatus(NetworkCheckingStatus newStatus)
        {
            // Setting the same status again does nothing. No message is published and the pending
            // verdicts are kept.
            if (status.Status != newStatus.Status)
            {
                status = newStatus;
                log.Info("Network status changed: {0}", status.Status);

                var message = new NetworkStatusChangedMessage(status);
                // Subscribers receive the change on the UI thread, even though the change may come
                // from an awaited ping task.
                messenger.BeginPublishOnUIThread(message);

                // Clears pending verdicts so that votes collected against the old status cannot
                // trigger another change.
                processingStatuses.Clear();
            }
        }
    }
}
