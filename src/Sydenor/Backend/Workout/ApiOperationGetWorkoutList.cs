/*
 * Lists the workouts in one category: the category id is sent as the category parameter, and
 * WorkoutDataFactory.ParseWorkoutList turns the JSON array of the answer into a read-only list of
 * WorkoutData.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Workout
{
    public class ApiOperationGetWorkoutList : ApiOperation<IReadOnlyList<WorkoutData>>
    {
        private readonly int categoryId;

        public ApiOperationGetWorkoutList(int categoryId)
        {
            this.categoryId = categoryId;
        }

        protected override string Uri => "/interval/list";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["category"] = categoryId.ToString();
        }

        protected override IReadOnlyList<WorkoutData> ParseResultArray(IList<object> json)
        {
            return WorkoutDataFactory.ParseWorkoutList(json);
        }
    }
}
