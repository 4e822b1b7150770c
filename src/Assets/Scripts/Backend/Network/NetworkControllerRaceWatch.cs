/*
 * Tracks the other riders of an online race and a results table for each split, on top of the
 * generic watch controller. Results arrive by two paths. A rider reported Finished in runtime data
 * gets a finish entry right away. Whole split tables arrive through UpdateSplitResults, are
 * stashed, and are merged on the next Update. A split is queued for request when the watch
 * distance comes within 600 m before it, or through RequestSplitResults(short); the pending index
 * is handed out once by the parameterless RequestSplitResults. Each merge re-ranks the split by
 * time, and SplitDataChanged reports the split index with a copy of its results.
 */
using MPCommon;
using MPCommon.Messages;
using PeldaRia.Logging;
using PeldaRia.Trajectories;
using PeldaRia.Utils;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using AiUnity.NLog.Core;

namespace Sydenor.Backend.Network
{
    public class NetworkControllerRaceWatch : NetworkControllerWatch, IOnlineRaceClientWorker
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        private readonly EventManager eventManager;
        private readonly EventData onlineRaceData;

        /// <summary>
        /// Finish results for riders whose info was unknown when they arrived; AddOrUpdateRiderInfo
        /// applies and removes each entry once that rider's info comes in.
        /// </summary>
        private readonly Dictionary<int, SplitResult> notMatchesFinishedResult = new Dictionary<int, SplitResult>();
        /// <summary>
        /// One table per split, keyed by rider user id and built in the constructor so that indexes
        /// match splits; the last table is the finish.
        /// </summary>
        private readonly List<Dictionary<int, UserSplitResultData>> splitsResults = new List<Dictionary<int, UserSplitResultData>>();

        // The focus moved to a new split position, the coresponding to this position results
        // need to be requested.
        private readonly HashSet<int> requestedSplits = new HashSet<int>();
        private DateTime lastSplitRequestCheck = DateTime.MinValue;
        /// <summary>
        /// -1 means no request is pending; a set index waits until RequestSplitResults() hands it
        /// out.
        /// </summary>
        private short requestedSplitIndex = -1;

        // Received results
        private int receivedSplitIndex = -1;
        /// <summary>
        /// Set together with receivedSplitIndex in UpdateSplitResults and consumed in Update; an
        /// index of -1 means nothing is waiting.
        /// </summary>
        private List<SplitResult> receivedSplitResults;
        
        protected readonly RouteDetailSplitData[] splits;
        
        /// <summary>
        /// Riders stay in riderInfos after a disconnect or inactivity, so result entries can still
        /// look up their info.
        /// </summary>
        protected override bool RemoveDisconnectedRiders => false;

        /// <summary>
        /// Raised with the split index and a new list of that split's current results.
        /// </summary>
        public event Action<int, List<UserSplitResultData>> SplitDataChanged;

        public NetworkControllerRaceWatch(Trajectory trajectory, EventData raceData,
            SportProfile sport, RouteDetailSplitData[] splits, string endPoint,
            string clientAppID)
            : base(trajectory, raceData.RouteId, sport, endPoint, clientAppID)
        {
            this.splits = splits;
            this.onlineRaceData = raceData;
            this.eventManager = IoC.Get<EventManager>();

            // One empty table for each split; UpdateSplitsResults and the finish lookups index
            // this list by split index.
            for (int i = 0; i < splits.Length; i++)
            {
                this.splitsResults.Add(new Dictionary<int, UserSplitResultData>());
            }
        }

        /// <summary>
        /// Indicates the current watch distance (for example of the main rider)
        /// </summary>
        public virtual double WatchDistance { get; set; }

        public List<UserSplitResultData> GetSplitResults(int splitIndex)
        {
            // An index at or beyond the split count gives an empty list; otherwise the caller gets
            // a copy of the table's values.
            Dictionary<int, UserSplitResultData> dict = splitIndex < splitsResults.Count ? splitsResults[splitIndex] : null;
            if (dict != null)
            {
                return dict.Values.ToList();
            }
            return new List<UserSplitResultData>();
        }
        
        public override void UpdateRidersRuntimeData(RidersRuntimeDataMessage msg, RidersInfoRequestMessage infoRequestMsg)
        {
            // The finish table's size is compared before and after the base update; it grows when
            // UpdateDataForNetRider adds new finishers, and only then is the finish split
            // reported.
            int finishedIndex = splits.Length - 1;

            // Current count of finished
            int count = splitsResults[finishedIndex].Count;

            base.UpdateRidersRuntimeData(msg, infoRequestMsg);
            
            // Notify online race results changed
            if (splitsResults[finishedIndex].Count > count)
            {
                SplitDataChanged?.Invoke(finishedIndex, splitsResults[finishedIndex].Values.ToList());
            }
        }

        protected override bool UpdateDataForNetRider(NetRider netRider, RiderRuntimeData data)
        {
            bool hasChanged = base.UpdateDataForNetRider(netRider, data);

            // A Finished status adds the rider to the finish table once, using the time from the
            // runtime data; later Finished messages for the same rider add nothing.
            if (data.Status == RiderStatus.Finished)
            {
                int finishedIndex = splits.Length - 1;
                if (!splitsResults[finishedIndex].ContainsKey(data.Id))
                {
                    var result = ConvertSplitResult(data.Id, data.Time);
                    UpdateSplitsResults(finishedIndex, new[] { result });

                    // In case there is no riderInfo in the receiving message.
                    // NOTE: the riders list is built on client in this case.
                    if (!riderInfos.ContainsKey(data.Id))
                    {
                        // True makes the base class store this data as unmatched and add the rider
                        // id to the info request.
                        return true;
                    }
                }
            }

            return hasChanged;
        }

        private List<UserSplitResultData> ConvertSplitResults(List<SplitResult> mpSplitResult)
        {
            return mpSplitResult.Select(ConvertSplitResult).ToList();
        }

        private UserSplitResultData ConvertSplitResult(SplitResult mpSplitResult)
        {
            return ConvertSplitResult(mpSplitResult.RiderId, mpSplitResult.Time);
        }

        private UserSplitResultData ConvertSplitResult(int riderUserId, uint timeMs)
        {
            // An unknown rider gives null, which is passed on to UpdateRiderInfo.
            NetRider rider = riderInfos.GetValueOrDefault(riderUserId, null);

            UserSplitResultData resultData = new UserSplitResultData
            {
                UserId = riderUserId,
                Time = TimeSpan.FromMilliseconds(timeMs)
            };

            return resultData.UpdateRiderInfo(rider);
        }

        public override void UpdateRidersInfo(RidersInfoMessage msg)
        {
            base.UpdateRidersInfo(msg);
            
            // Update results
            List<int> indexesToNotify = new List<int>();
            // Entries with an empty NameLong were made before their rider's info arrived; they are
            // refreshed now, and their split is reported after the loop.
            for (int index = 0; index < splitsResults.Count; index++)
            {
                var results = splitsResults[index];

                // If result not has information
                var notUpdated = results.Values.Where(x => string.IsNullOrEmpty(x.NameLong)).ToArray();
                if (notUpdated.Length > 0)
                {
                    indexesToNotify.Add(index);
                    
                    foreach (var res in notUpdated)
                    {
                        res.UpdateRiderInfo(riderInfos.GetValueOrDefault(res.UserId, null));
                    }
                }
            }

            // Notify results changed
            foreach (var index in indexesToNotify)
            {
                SplitDataChanged?.Invoke(index, splitsResults[index].Values.ToList());
            }
        }

        protected override void UpdateNetRiderWithNetworkInfo(NetRider rider, RiderInfo info)
        {
            // Unlike the base class, passes whether the race event is external.
            rider.UpdateWithNetworkInfo(info, onlineRaceData.IsExternal());
        }

        /// <summary>
        /// The room is keyed by the race id rather than the route id.
        /// </summary>
        public override RoomId RoomId => new RoomId(RideKind.OnlineRace, onlineRaceData.Id);

        public void RequestSplitResults(short splitIndex)
        {
            // The call is ignored while another request is pending, and each split is requested at
            // most once in the controller's lifetime.
            if (this.requestedSplitIndex != -1)
            {
                return;
            }

            if (this.requestedSplits.Contains(splitIndex))
            {
                return;
            }

            this.requestedSplitIndex = splitIndex;
            this.requestedSplits.Add(splitIndex);
        }
        
        protected override NetRider AddOrUpdateRiderInfo(RiderInfo info)
        {
            NetRider addedRider = base.AddOrUpdateRiderInfo(info);

            // Check is finished when rider not exists
            if (notMatchesFinishedResult.ContainsKey(info.Id) && addedRider != null)
            {
                SplitResult spResult = notMatchesFinishedResult[info.Id];

                bool lastConnectionState = addedRider.ReceivedRuntimeData;

                addedRider.UpdateWithFinishTime(spResult);

                // Riders connected changed.
                if (!lastConnectionState)
                {
                    OnRiderConnected(addedRider);
                }

                notMatchesFinishedResult.Remove(info.Id);
            }

            return addedRider;
        }
        
        private void CheckRequestSplitIndex()
        {
            // The scan runs at most every two seconds, and only once rider info first arrived at
            // least five seconds earlier.
            if (DateTime.UtcNow.Subtract(lastSplitRequestCheck).TotalSeconds < 2)
            {
                return;
            }

            if (splits == null || splits.Length == 0 || 
                infosUpdated == DateTime.MinValue || 
                DateTime.UtcNow.Subtract(infosUpdated).TotalSeconds < 5)
            {
                return;
            }

            // The timestamp moves only when a scan actually runs.
            lastSplitRequestCheck = DateTime.UtcNow;

            for (short index = 0; index < splits.Length; index++)
            {
                if (!requestedSplits.Contains(index))
                {
                    RouteDetailSplitData info = splits[index];
                    // The window is the 600 m before a split, both ends excluded; a split at 5000
                    // m is requested while the watch distance is between 4400 and 5000. At most
                    // one split is picked per scan.
                    if (this.WatchDistance < info.Distance && this.WatchDistance > info.Distance - 600d)
                    {
                        requestedSplitIndex = index;
                        requestedSplits.Add(index);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A new entry for a user replaces the old one. Positions are then renumbered from 1 by
        /// ascending time; for example, times of 62 s and 58 s get positions 2 and 1.
        /// </summary>
        private void UpdateSplitsResults(int index, IEnumerable<UserSplitResultData> list)
        {
            var dict = splitsResults[index];
            foreach (var value in list)
            {
                dict[value.UserId] = value;
            }

            var orderedList = dict.Values.OrderBy(x => x.Time);

            int position = 1;
            foreach (var val in orderedList)
            {
                val.Position = position;
                position++;
            }
        }

        #region service methods

        public override void Update()
        {
            base.Update();

            // Merges the results stashed by UpdateSplitResults, notifies listeners, then clears
            // the stash.
            if (receivedSplitIndex > -1)
            {
                log.Info("Split results received in online race controller index:{0}", receivedSplitIndex);

                this.UpdateSplitsResults(receivedSplitIndex, ConvertSplitResults(receivedSplitResults));

                this.SplitDataChanged?.Invoke(receivedSplitIndex, splitsResults[receivedSplitIndex].Values.ToList());

                receivedSplitIndex = -1;
                receivedSplitResults = null;
            }
            
            CheckRequestSplitIndex();
        }

        protected override void UpdateNetRiderWithData(NetRider netRider, RiderRuntimeData data)
        {
            // Update the net riders.
            double currentTime = eventManager.GetServerTimeSince(onlineRaceData.StartTimeUtc);
            // Remote riders are advanced using the server time elapsed since the race start.
            netRider.UpdateWithNetworkEventData(data, currentTime);
        }

        #endregion

        #region IOnlineRaceClientWorker implementation

        public virtual void FillSplitResults(SplitResultsMessage msg)
        {
        }

        /// <summary>
        /// Hands out the pending index once and clears it; -1 means there is nothing to request.
        /// </summary>
        public short RequestSplitResults()
        {
            short index = -1;
            if (this.requestedSplitIndex > -1)
            {
                index = this.requestedSplitIndex;
                this.requestedSplitIndex = -1;

                log.Info("Split index:{0} requested from controller", index);
            }
            return index;
        }

        /// <summary>
        /// Riders without info go into the info request. On the finish split, their result is held
        /// in notMatchesFinishedResult, while known riders get their finish time at once. The
        /// results are only stashed here; a second message before Update replaces the stash.
        /// </summary>
        public void UpdateSplitResults(SplitResultsMessage msg, RidersInfoRequestMessage infoRequestMsg)
        {
            // Get if last split is received (online race!)
            bool isFinishedSplit = msg.Index == splits.Length - 1;
            
            for (int i = 0; i < msg.Results.Count; i++)
            {
                var result = msg.Results[i];
                
                // It's necessary also check info, because at the moment when result are showing
                // the rider info could be removed by disconnect.
                if (!riderInfos.ContainsKey(result.RiderId))
                {
                    infoRequestMsg.AddRiderId(result.RiderId);
                    
                    // Need to request the rider info, when is finished.
                    if (isFinishedSplit)
                    {
                        notMatchesFinishedResult[result.RiderId] = result;
                    }
                }
                else if (isFinishedSplit)
                {
                    riderInfos[result.RiderId].UpdateWithFinishTime(result);
                }
            }
            receivedSplitResults = msg.Results;
            receivedSplitIndex = msg.Index;
        }

        #endregion
    }
}
