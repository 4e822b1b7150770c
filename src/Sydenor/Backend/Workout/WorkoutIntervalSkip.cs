namespace Sydenor.Backend.Workout
{
    public class WorkoutIntervalSkip
    {
        public double TrainingTime { get; set; }
        public double WorkoutTime { get; set; }
        public double Duration { get; set; }
    }
}
