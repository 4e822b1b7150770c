using System.Timers;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Event;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using MPCommon.Messages;

namespace Sydenor.Backend.Network
{
    /// <summary>
    /// Network controller implementation for group ride training.
    /// </summary>
    /// <seealso cref="NetworkControllerRide" />
    public class NetworkControllerGroupRide : NetworkControllerRide
    {
        private readonly GroupRideTraining groupRideTraining;

        private readonly EventManager eventManager;

        public NetworkControllerGroupRide(GroupRideTraining training, string endPoint, string clientAppId)
            : base(training, endPoint, clientAppId)
        {
            groupRideTraining = training;
            eventManager = Caliburn.Micro.IoC.Get<EventManager>();
        }

        /// <summary>
        /// The room is keyed by the OnlineRace kind plus the group ride id, so every participant of
        /// the same group ride joins the same room.
        /// </summary>
        public override RoomId RoomId => new RoomId(RideKind.OnlineRace, groupRideTraining.GroupRide.Id);

        private readonly System.TimeSpan ConfirmFinishedPacketTimeout = System.TimeSpan.FromSeconds(5);

        /// <summary>
        /// MinValue marks that no finished packet has been sent yet.
        /// </summary>
        private System.TimeSpan finishPacketTimestamp = System.TimeSpan.MinValue;

        public System.TimeSpan FinishPacketTimeStamp
        {
            get => finishPacketTimestamp;
            // Write-once: only the first assignment after MinValue is kept, so repeated finished
            // packets never move the timestamp forward.
            private set
            {
                if (finishPacketTimestamp == System.TimeSpan.MinValue)
                {
                    finishPacketTimestamp = value;
                }
            }
        }

        /// <summary>
        /// Returns MinValue unchanged while no finished packet was sent, otherwise the elapsed time
        /// since the first one.
        /// </summary>
        public System.TimeSpan TimeSinceFinishPacketSend(System.TimeSpan now) 
        {
            if(FinishPacketTimeStamp != System.TimeSpan.MinValue)
            {
                return now - FinishPacketTimeStamp;
            }

            return FinishPacketTimeStamp;
        }

        public bool FinishedConfirmed { get; private set; } = false;
        
        /// <summary>
        /// A finished training keeps the client running only until the server echoes the finished
        /// status or the 5 second window passes.
        /// </summary>
        protected override bool ShouldClientStart()
        {
            if(groupRideTraining.State == TrainingState.Finished)
            {
                // the training is already finished - we dont need to start when already finished
                if (FinishedConfirmed)
                {
                    return false;
                }
                else
                {
                    // check if we didnt send the finished packet just recently
                    // if so, let the start through and send the packet
                    // but if the packet was not responded to in a sane timeout 
                    // (5 seconds - UDP packet needs to arrive, be process and respond back to 
                    // a) confirm the finished packet was received - and mark as confirmed
                    // b) take the finished packet as operation that can't be processed - don't respond
                    //    and leave the client to time out
                    // dont continue starting the network controller -- keep it stopped and save power
                    if(FinishPacketTimeStamp != System.TimeSpan.MaxValue)
                    {
                        return !(TimeSinceFinishPacketSend(Clock.Now) > ConfirmFinishedPacketTimeout);
                    }               
                }
            }
            return !NeedAppUpdateOrBanned;
        }

        protected override void UpdateNetRiderWithData(NetRider netRider, RiderRuntimeData data)
        {
            // Net rider data is aligned to server time elapsed since the group ride start, not to
            // the local clock.
            double serverOffset = eventManager.GetServerTimeSince(groupRideTraining.GroupRide.StartTimeUtc);
            netRider.UpdateWithNetworkEventData(data, serverOffset );
        }

        protected override bool UpdateDataForNetRider(NetRider netRider, RiderRuntimeData data)
        {
            // this should never happen, data should contain network rider data only (not twice with a real)
            if (groupRideTraining.MainRider.UserId == data.Id)
            {
                // Data for the main rider is not applied to a net rider; it only carries the
                // finish confirmation and the server-side distance.
                UpdateDataForRealRider(data);
                return false;
            }
            else
            {
                return base.UpdateDataForNetRider(netRider, data);
            }
        }

        public override void FillRidersRuntimeData(RidersRuntimeDataMessage msg)
        {
            var data = NetworkRuntimeDataFactory.CreateNormalRuntimeData(groupRideTraining);
            // A prepared rider reports zero time so the start is not offset.
            if (groupRideTraining.IsPrepared)
            {
                data.Status = RiderStatus.Prepared;
                data.Time = 0;
            }
            else
            {
                RiderStatus status = RiderStatus.Running;
                if (groupRideTraining.IsCompleted)
                {
                    status = RiderStatus.Finished;
                    // Called on every fill while completed, but the setter keeps the first time
                    // only.
                    FinishPacketTimeStamp = Clock.Now;
                }

                data.Status = status;
                // EventTime is scaled by MilliInSec and truncated to uint.
                data.Time = (uint)(groupRideTraining.EventTime * TrainingConstants.MilliInSec);
            }
            msg.RidersData.Add(data);
        }

        private void UpdateDataForRealRider(RiderRuntimeData data)
        {
            // The server echoing Finished for the main rider is the confirmation that stops
            // further client starts.
            if (data.Status == RiderStatus.Finished)
            {
                FinishedConfirmed = true;
            }
            
            // Distance only ever grows here; a smaller server value never shortens the local route
            // distance.
            if (data.Distance > groupRideTraining.MainRider.RouteDistance)
            {
                groupRideTraining.MainRider.RouteDistance = data.Distance;
            }
        }
    }
}
