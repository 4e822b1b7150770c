namespace Sydenor.Backend.Workout
{
    public class WorkoutImportResultData
    {
        public WorkoutData Workout { get; set; }
        public bool IsNew { get; set; }
    }
}
