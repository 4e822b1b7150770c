using Sydenor.Backend.Category;

namespace Sydenor.Backend.Workout
{
    public class WorkoutSearchFilter : BaseSearchFilter
    {
        public int[] WorkoutTypes { get; set; }
    }
}
