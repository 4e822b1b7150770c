/*
 * Asks the API to delete one of the user's workouts: a DELETE request to the user interval
 * endpoint, with the workout id sent as the intervalid parameter.
 */
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Workout
{
    public class ApiOperationDeleteWorkout : ApiOperation
    {
        private readonly int workoutId;

        public ApiOperationDeleteWorkout(int workoutId)
        {
            this.workoutId = workoutId;
        }

        protected override string Uri => "/user/interval";

        protected override HttpMethod HttpMethod => HttpMethod.Delete;

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["intervalid"] = workoutId.ToString();
        }
    }
}
