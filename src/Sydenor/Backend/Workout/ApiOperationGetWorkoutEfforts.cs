/*
 * Fetches the rides that one user made on one workout; the workout id and the user name are sent
 * as intervalid and username, and the JSON array of the answer is parsed into a list of
 * WorkoutEffortData by WorkoutDataFactory.ParseWorkoutEffortList.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Workout
{
    /// <summary>
    /// The rides of a user on a workout.
    /// </summary>
    public class ApiOperationGetWorkoutEfforts : ApiOperation<List<WorkoutEffortData>>
    {
        private readonly int workoutId;
        private readonly string userName;

        public ApiOperationGetWorkoutEfforts(int workoutId, string userName)
        {
            this.workoutId = workoutId;
            this.userName = userName;
        }

        protected override string Uri => "/interval/efforts";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["intervalid"] = workoutId.ToString();
            p["username"] = userName;
        }

        protected override List<WorkoutEffortData> ParseResultArray(IList<object> json)
        {
            return WorkoutDataFactory.ParseWorkoutEffortList(json);
        }
    }
}
