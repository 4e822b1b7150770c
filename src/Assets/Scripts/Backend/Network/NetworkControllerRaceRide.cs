/*
 * Runs the local rider's side of an online race on top of the race-watching controller. It sends
 * the rider's own info and runtime data, queues split times for upload and keeps the local rider
 * out of the remote rider list. SetSplitResult queues each split time. FillSplitResults drains
 * that queue one entry per call, at most once every two seconds. The last split's result is also
 * kept and attached to every runtime-data message. Incoming data about the local rider records
 * when the server first reports it finished and raises its RouteDistance.
 */
using MPCommon.Messages;
using PeldaRia.Utils;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User.Settings;
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Network
{
    public class NetworkControllerRaceRide : NetworkControllerRaceWatch
    {
        private readonly RaceTraining routeTraining;

        private SplitResult finishResult;
        /// <summary>
        /// Starting at MinValue lets the first FillSplitResults call pass the two-second throttle.
        /// </summary>
        private DateTime lastSplitSend = DateTime.MinValue;

        // Split results prepared to send.
        private readonly List<LocalSplitResult> splitResultsToSend = new List<LocalSplitResult>();
        /// <summary>
        /// MinValue means the server has not yet reported the local rider as finished;
        /// UpdateDataForRealRider sets it once.
        /// </summary>
        private DateTime finishConfirmTimeStamp = DateTime.MinValue;

        public NetworkControllerRaceRide(RaceTraining routeTraining, SportProfile sport, RouteDetailSplitData[] splits, string endPoint,
            string clientAppId)
            : base(routeTraining.Route, routeTraining.OnlineRace, sport, splits, endPoint, clientAppId)
        {
            this.routeTraining = routeTraining;
        }

        /// <summary>
        /// Finished confirmed by OnlineRace server.
        /// </summary>
        public bool IsFinishStatusConfirmed => finishConfirmTimeStamp != DateTime.MinValue;

        private RaceTraining GetOnlineRaceTraining()
        {
            return routeTraining;
        }

        /// <summary>
        /// The watch distance follows the main rider's distance, and the setter ignores
        /// assignments, so the base class picks splits to request by the local rider's position.
        /// </summary>
        public override double WatchDistance
        {
            get => routeTraining.MainRider.Distance;
            set { }
        }

        /// <summary>
        /// Returning false for the local rider's own data keeps the base class from storing it as
        /// unmatched or adding it to the info request.
        /// </summary>
        protected override bool UpdateDataForNetRider(NetRider netRider, RiderRuntimeData data)
        {
            if (routeTraining.MainRider.UserId == data.Id)
            {
                UpdateDataForRealRider(data);
                return false;
            }

            return base.UpdateDataForNetRider(netRider, data);
        }

        public override void FillSplitResults(SplitResultsMessage msg)
        {
            // At most one split result is sent per two seconds; for example, after a send at 10.0
            // s, a call at 11.5 s returns without touching the message.
            if (DateTime.UtcNow.Subtract(lastSplitSend).TotalSeconds < 2.0f)
            {
                return;
            }

            if (splitResultsToSend.Count == 0)
            {
                return;
            }

            // The oldest queued split goes first, and only one result goes into each message; it
            // is dequeued only after it is written.
            LocalSplitResult result = this.splitResultsToSend[0];
            msg.Index = (short)result.splitIndex;
            msg.AddResult(result.result);
            lastSplitSend = DateTime.UtcNow;

            splitResultsToSend.RemoveAt(0);
        }

        private void UpdateDataForRealRider(RiderRuntimeData data)
        {
            // Only the first Finished status stamps the time, so later Finished messages don't
            // move it.
            if (!this.IsFinishStatusConfirmed && data.Status == RiderStatus.Finished)
            {
                this.finishConfirmTimeStamp = DateTime.UtcNow;
            }

            // RouteDistance only grows; a server distance below the current value is ignored.
            if (data.Distance > routeTraining.MainRider.RouteDistance)
            {
                routeTraining.MainRider.RouteDistance = data.Distance;
            }
        }

        public void SetSplitResult(int index, int userId, TimeSpan time)
        {
            // The time is cut to whole milliseconds by the uint cast; for example, 62.5007 s
            // becomes 62500.
            LocalSplitResult result = new LocalSplitResult
            {
                splitIndex = index,
                result = new SplitResult()
                {
                    RiderId = userId,
                    Time = (uint)time.TotalMilliseconds
                }
            };

            // The last split is the finish; its result is kept so that FillRidersRuntimeData sends
            // it with every runtime-data message.
            if (index == splits.Length - 1)
            {
                // Set the finished result.
                finishResult = result.result;
            }

            splitResultsToSend.Add(result);
        }
        
        protected override NetRider AddOrUpdateRiderInfo(RiderInfo info)
        {
            // Null for the local rider keeps it out of riderInfos.
            return routeTraining.MainRider.UserId == info.Id ? null : base.AddOrUpdateRiderInfo(info);
        }
        
        public override void FillRidersInfo(RidersInfoMessage msg)
        {
            msg.Riders.Add(NetworkRuntimeDataFactory.CreateRiderInfo(routeTraining));
        }
        
        public override void FillRidersRuntimeData(RidersRuntimeDataMessage msg)
        {
            msg.RidersData.Add(NetworkRuntimeDataFactory.CreateOnlineRaceRuntimeData(GetOnlineRaceTraining(), finishResult));
        }
        
        /// <summary>
        /// SplitResultsMessage carries the split index apart from its results, so the queue keeps
        /// the two together.
        /// </summary>
        private struct LocalSplitResult
        {
            public int splitIndex;
            public SplitResult result;
        }
    }
}
