/*
 * A rider without a route that registers sample buffers for speed and distance when it is built;
 * its per-step value update is empty, so it keeps no position of its own.
 */
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders
{
    public sealed class FreeRideRider : RealRider
    {
        public FreeRideRider(UserData userData, SportProfile sport, BikeType bike) : base(userData, sport, bike)
        {
            InitializeSamplesBuffers();
        }

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
        }

        protected override void InitializeSamplesBuffers()
        {
            AddAttributeBuffer(SydenorAttribute.Speed);
            AddAttributeBuffer(SydenorAttribute.Distance);
        }
    }
}
