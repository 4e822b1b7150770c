/*
 * Workout category storage; the constructor passes type and userId to the base in swapped order.
 */
using Sydenor.Backend.Category;

namespace Sydenor.Backend.Workout
{
    public class WorkoutCategoryDao : CategoryDao
    {
        public WorkoutCategoryDao(int userId, string type) : base(type, userId)
        {
        }
    }
}
