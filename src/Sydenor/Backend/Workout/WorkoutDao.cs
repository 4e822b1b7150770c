/*
 * Workout storage by category, passing userId and type through to CategoryItemsDao unchanged.
 */
using Sydenor.Backend.Category;

namespace Sydenor.Backend.Workout
{
    public class WorkoutDao : CategoryItemsDao<WorkoutData>
    {
        public WorkoutDao(int userId, string type) : base(userId, type)
        {
        }
    }
}
