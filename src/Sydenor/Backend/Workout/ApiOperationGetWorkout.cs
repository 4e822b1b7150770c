/*
 * Fetches one workout's detail, sending its id as intervalid, and turns the JSON object of the
 * answer into a WorkoutData with WorkoutDataFactory.ParseWorkout; the HTTP method is not
 * overridden here.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Workout
{
    public class ApiOperationGetWorkout : ApiOperation<WorkoutData>
    {
        private readonly int workoutId;

        public ApiOperationGetWorkout(int workoutId)
        {
            this.workoutId = workoutId;
        }

        protected override string Uri => "/interval/detail";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["intervalid"] = workoutId.ToString();
        }

        protected override WorkoutData ParseResultObject(IDictionary<string, object> json)
        {
            return WorkoutDataFactory.ParseWorkout(json);
        }
    }
}
