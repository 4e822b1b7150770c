/*
 * Workout category list; only the endpoint differs from ApiOperationGetCategories.
 */
using Sydenor.Backend.Category;

namespace Sydenor.Backend.Workout
{
    public class ApiOperationGetWorkoutCategories : ApiOperationGetCategories
    {
        protected override string Uri => "/interval/categories";
    }
}
