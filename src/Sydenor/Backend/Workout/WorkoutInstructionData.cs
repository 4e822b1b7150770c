using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Workout
{
    public class WorkoutInstructionData : BaseData
    {
        public string Text;
        public float ShowTimeDuration;
        public float TimeFromStart;
    }
}
