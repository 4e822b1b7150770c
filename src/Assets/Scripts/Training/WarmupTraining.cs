/*
 * Free-ride training that passes its rider and name through, with the activity type fixed to
 * Warmup.
 */
using Sydenor.Backend.Activity;
using Sydenor.Backend.Device;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training
{
    public class WarmupTraining : FreeRideTraining
    {
        public WarmupTraining(FreeRideRider rider, string name) : base(rider, ActivityType.Warmup, name)
        {
        }
    }
}
