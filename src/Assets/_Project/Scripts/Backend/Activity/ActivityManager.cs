/*
 * Sends locally stored activities to the server and tracks their imports until each one finishes.
 * Init reads the stored activities: those never sent are queued, those still importing get a state
 * check, and those already imported are deleted. Each RefreshAsync call does one step, either
 * sending a queued activity if the queue's retry gate allows it, or polling the import check with
 * the fewest tries. A successful send stores the server's process id as an Importing record and
 * registers a check. When a completed check reports success the local copy is deleted, and
 * otherwise the error is saved. Progress is published through the event aggregator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Activity.AsyncState;
using Sydenor.Backend.Api;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;

namespace Sydenor.Backend.Activity
{
    public class ActivityManager : IActivityManager, IRefreshable
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private static readonly TimeSpan ActivityImportTimeout = TimeSpan.FromSeconds(120);

        private readonly ActivityDao dao;

        private readonly int userId;

        private readonly IEventAggregator messenger;

        /// <summary>
        /// Local ids currently being sent, always accessed under a lock because work continues on
        /// thread-pool threads after ConfigureAwait(false).
        /// </summary>
        private readonly HashSet<int> sendingActivities = new HashSet<int>();

        private readonly ActivityImportQueue importQueue = new ActivityImportQueue();

        /// <summary>
        /// Pending server-side import checks keyed by local id, shared between the import and check
        /// paths under a lock.
        /// </summary>
        private readonly Dictionary<int, ApiAsyncStateCheck> importChecks = new Dictionary<int, ApiAsyncStateCheck>();

        public ActivityManager(int userId)
        {
            this.userId = userId;
            messenger = IoC.Get<IEventAggregator>();
            dao = new ActivityDao(userId);
        }

        public void Init()
        {
            // Must run before refreshing, or activities stored earlier are neither queued nor
            // checked.
            InitImportChecks();
        }

        public IReadOnlyList<ActivityData> GetAllNotImported()
        {
            return dao.LoadAll();
        }

        public void Save(ActivityData activity)
        {
            activity.UserId = userId;
            dao.Save(activity);
        }

        public void StartImport(ActivityData activity)
        {
            // The returned task is not awaited, so the send runs in the background and reports
            // back only through published messages.
            ImportAsync(activity);
        }

        public bool IsSending(int localId)
        {
            lock (sendingActivities)
            {
                return sendingActivities.Contains(localId);
            }
        }

        public Task<ActivityApiData> GetActivityFromApi(int id, CancellationToken token)
        {
            return new ApiOperationGetActivity(id).SendAsync(token, false);
        }

        async Task IRefreshable.RefreshAsync()
        {
            var localId = importQueue.CheckAndDequeue();
            if (localId >= 0)
            {
                // When a queued activity is due, sending it uses the whole refresh and no check is
                // polled in that call.
                await ImportAsync(localId);
                return;
            }

            KeyValuePair<int, ApiAsyncStateCheck> top;
            lock (importChecks)
            {
                if (importChecks.Count <= 0)
                {
                    return;
                }

                // Only one check is polled per refresh, and it is the one with the lowest
                // NumTries.
                top = importChecks.OrderBy(kv => kv.Value.NumTries).FirstOrDefault();
            }

            // The await happens outside the lock, because the check path takes the lock again
            // itself.
            await CheckImportAsync(top.Key, top.Value);
        }

        private async Task ImportAsync(int localId)
        {
            var activity = dao.Load(localId);
            if (activity == null)
            {
                log.Error($"ImportAsync: cannot load activity: {localId}");
                return;
            }

            await ImportAsync(activity);
        }

        private async Task ImportAsync(ActivityData activity)
        {
            // A second request for an activity that is still being sent is ignored.
            if (IsSending(activity.LocalId))
            {
                log.Warn($"Sending activity with local ID {activity.LocalId} is already in progress");
                return;
            }

            string asyncId = null;
            try
            {
                AddSendingActivity(activity.LocalId);
                messenger.PublishOnCurrentThread(new ActivitySendRefreshedMessage(activity.LocalId,
                    ActivitySendState.Sending));
                // Because of ConfigureAwait(false), everything after this line, including later
                // publishes, may run on a thread-pool thread.
                asyncId = await new ApiOperationImportActivity(activity, ActivityImportTimeout).SendAsync(true).ConfigureAwait(false);
                RemoveSendingActivity(activity.LocalId);
            }
            catch (Exception ex)
            {
                RemoveSendingActivity(activity.LocalId);
                log.Error(ex,
                    $"Unable to complete ApiOperationImportActivity, routeId: {activity.RouteId}, start time: {activity.StartTimeUtc}, {ex.Message}");
            }

            // An exception or an empty id both count as a failed send.
            if (string.IsNullOrEmpty(asyncId))
            {
                messenger.PublishOnCurrentThread(new ActivitySendRefreshedMessage(activity.LocalId,
                    ActivitySendState.Error));
                // The activity goes back into the queue, and SetFailed holds back CheckAndDequeue
                // until the retry check allows another attempt.
                importQueue.Enqueue(activity.LocalId);
                importQueue.SetFailed();
                return;
            }

            messenger.PublishOnCurrentThread(new ActivitySendRefreshedMessage(activity.LocalId,
                ActivitySendState.Success));
            importQueue.ResetCheck();
            activity.Import = new ActivityImportData()
            {
                Id = asyncId,
                State = ActivityImportState.Importing
            };
            // The Importing record is saved before the check is registered, so after a restart
            // Init finds it and creates the check again.
            dao.Save(activity);
            messenger.PublishOnCurrentThread(
                new ActivityImportRefreshedMessage(activity.LocalId, 0, activity.Import));

            lock (importChecks)
            {
                importChecks[activity.LocalId] = new ApiAsyncStateCheck(activity.Import.Id, true);
            }
        }

        private async Task CheckImportAsync(int localId, ApiAsyncStateCheck check)
        {
            // If the check's retry gate is not open yet, nothing is requested.
            if (!check.CheckRetry())
            {
                return;
            }

            var o = new ApiOperationGetAsyncState(check.Id);
            var data = await o.SendAsync(false).ConfigureAwait(false);
            // A null response leaves the check in place to be polled again.
            if (data == null)
            {
                return;
            }

            // A response with no id drops the check, leaves the stored record untouched, and
            // publishes nothing.
            if (string.IsNullOrEmpty(data.Id))
            {
                lock (importChecks)
                {
                    importChecks.Remove(localId);
                }
                return;
            }

            if (!data.Completed)
            {
                return;
            }

            lock (importChecks)
            {
                importChecks.Remove(localId);
            }

            var importData = new ActivityImportData
            {
                Id = data.Id,
                State = ActivityImportState.Success
            };

            // Both a Failed and a Pending state count as an error once the server marks the job
            // completed.
            if (data.State == ApiAsyncState.Failed || data.State == ApiAsyncState.Pending)
            {
                importData.State = ActivityImportState.Error;
                importData.Error = data.StateDetail;
                log.Error($"Activity imported failed: {localId}, {importData.Id}: {importData.Error}");
            }

            messenger.PublishOnCurrentThread(new ActivityImportRefreshedMessage(localId, data.ActivityId,
                importData));

            var activity = dao.Load(localId);
            if (activity == null)
            {
                log.Error($"CheckImportAsync: cannot load activity: {localId}, {importData.State}");
                return;
            }

            if (importData.State == ActivityImportState.Success)
            {
                // The server id is set only for the log line, since the activity is deleted next.
                activity.Id = data.ActivityId;
                log.Info($"activity successfully imported localId: {activity.LocalId}, {activity.StartTimeUtc}, " +
                    $"activityId:{activity.Id}, activityImportId:{activity.Import.Id}"); 
             
                dao.Delete(activity);
            }
            else
            {
                // The stored record now holds the error, and Init will neither queue nor check it
                // again.
                activity.Import = importData;
                dao.Save(activity);
            }
        }

        public void DeleteActivity(ActivityData activity)
        {
            // Removing the id from the queue first stops a later refresh from trying to load and
            // send the deleted activity.
            importQueue.Remove(activity.LocalId);
            dao.Delete(activity);
        }

        private void InitImportChecks()
        {
            var activities = dao.LoadAll();
            foreach (var a in activities)
            {
                if (a.Import == null)
                {
                    log.Info($"Init: enqueue activity for import: {a.LocalId}, {a.StartTimeUtc}");
                    importQueue.Enqueue(a.LocalId);
                    continue;
                }

                // Init runs before any refresh, so importChecks is written here without its lock.
                if (a.Import.State == ActivityImportState.Importing)
                {
                    importChecks[a.LocalId] = new ApiAsyncStateCheck(a.Import.Id, false);
                    continue;
                }

                if (a.Import.State == ActivityImportState.Success)
                {
                    log.Error($"Init: activity successfully imported localId: {a.LocalId}, " +
                        $"{a.StartTimeUtc}, activityId:{a.Id}, activityImportId:{a.Import.Id}");
                    dao.Delete(a);
                }
            }
        }

        private void AddSendingActivity(int localId)
        {
            lock (sendingActivities)
            {
                sendingActivities.Add(localId);
            }
        }

        private void RemoveSendingActivity(int localId)
        {
            lock (sendingActivities)
            {
                sendingActivities.Remove(localId);
            }
        }

        public void RemoveAllActivities()
        {
            dao.RemoveAll();
        }
    }
}
