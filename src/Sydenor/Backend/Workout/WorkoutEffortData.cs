using System;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Workout
{
    public class WorkoutEffortData : BaseData
    {
        public DateTime Date;
        public TimeSpan Duration;
        public float Tss;
        public float If;
    }
}
