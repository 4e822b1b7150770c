/*
 * Declares what a training chart must support: positioning a route rider, and creating a rider pin
 * from an id and color.
 */
using Sydenor.Backend.Training.Riders;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart {
    public interface ITrainingAltitudeChart {
        bool PositionRider(IRouteRider rider, bool mainRider, bool groupRideLeader = false);

        RiderPinViewBase CreateRiderPin(int riderId, Color riderColor, bool groupRideLeader);
    }
}
