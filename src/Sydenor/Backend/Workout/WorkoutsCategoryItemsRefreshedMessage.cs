/*
 * Gives the workouts loaded for one category a workout-specific message type; the category id and
 * the list go to the base class.
 */
using System.Collections.Generic;
using Sydenor.Backend.Category;

namespace Sydenor.Backend.Workout
{
    public class WorkoutsCategoryItemsRefreshedMessage : CategoryItemsRefreshedMessage<WorkoutData>
    {
        public WorkoutsCategoryItemsRefreshedMessage(int categoryId, IReadOnlyList<WorkoutData> data) : base(categoryId, data)
        {
        }
    }
}
