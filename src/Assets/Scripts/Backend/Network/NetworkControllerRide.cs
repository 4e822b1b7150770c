/*
 * Runs the network controller for a normal route ride. It sends the local rider's info and runtime
 * data, keeps the local rider out of the remote rider list and stops the client once the training
 * is finished.
 */
using MPCommon.Messages;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Network
{
    public class NetworkControllerRide : NetworkControllerWatch
    {
        private readonly RouteTraining routeTraining;

        public NetworkControllerRide(RouteTraining routeTraining, string endPoint, string clientAppId) :
            base(routeTraining.Route, routeTraining.RouteId, routeTraining.Sport, endPoint, clientAppId)
        {
            this.routeTraining = routeTraining;
        }
        
        /// <summary>
        /// Once the training is finished, Update neither starts a client nor keeps a running one;
        /// it ends the client instead.
        /// </summary>
        protected override bool ShouldClientStart()
        {
            return base.ShouldClientStart() && !routeTraining.IsFinished;
        }

        public override void FillRidersInfo(RidersInfoMessage msg)
        {
            msg.Riders.Add(NetworkRuntimeDataFactory.CreateRiderInfo(routeTraining));
        }

        public override void FillRidersRuntimeData(RidersRuntimeDataMessage msg)
        {
            msg.RidersData.Add(NetworkRuntimeDataFactory.CreateNormalRuntimeData(routeTraining));
        }
        /// <summary>
        /// Null for the local rider means it never enters riderInfos.
        /// </summary>
        protected override NetRider AddOrUpdateRiderInfo(RiderInfo info)
        {
            return routeTraining.MainRider.UserId == info.Id ? null : base.AddOrUpdateRiderInfo(info);
        }
        
        /// <summary>
        /// Data about the local rider never leads to an info request, and the base rule still skips
        /// riders who are disconnected.
        /// </summary>
        protected override bool ShouldAddNetRiderByData(RiderRuntimeData firstRuntimeData)
        {
            return routeTraining.MainRider.UserId != firstRuntimeData.Id && 
                base.ShouldAddNetRiderByData(firstRuntimeData);
        }
    }
}
