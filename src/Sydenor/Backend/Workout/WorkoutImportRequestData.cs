namespace Sydenor.Backend.Workout
{
    public class WorkoutImportRequestData
    {
        public string FileName;
        public string Content;
    }
}
