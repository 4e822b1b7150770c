/*
 * Free-ride training that passes its rider and name through, with the activity type fixed to
 * Cooldown.
 */
using Sydenor.Backend.Activity;
using Sydenor.Backend.Device;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training
{
    public class CooldownTraining : FreeRideTraining
    {
        public CooldownTraining(FreeRideRider rider, string name) : base(rider, ActivityType.Cooldown, name)
        {
        }
    }
}
