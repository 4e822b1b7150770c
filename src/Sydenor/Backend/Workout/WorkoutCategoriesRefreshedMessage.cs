/*
 * Gives the refreshed category list a workout-specific message type; the list itself is handed to
 * the base class.
 */
using System.Collections.Generic;
using Sydenor.Backend.Category;

namespace Sydenor.Backend.Workout
{
    public class WorkoutCategoriesRefreshedMessage : CategoriesRefreshedMessage
    {
        public WorkoutCategoriesRefreshedMessage(IReadOnlyList<CategoryData> categories) : base(categories)
        {
        }
    }
}
