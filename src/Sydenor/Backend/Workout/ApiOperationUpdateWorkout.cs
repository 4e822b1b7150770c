/*
 * Sends a workout's new name and description with a POST to the update endpoint, along with its id
 * as intervalid; no answer is parsed here.
 */
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Workout
{
    public class ApiOperationUpdateWorkout : ApiOperation
    {
        private readonly int workoutId;
        private readonly WorkoutUpdateData data;

        public ApiOperationUpdateWorkout(int workoutId, WorkoutUpdateData data)
        {
            this.workoutId = workoutId;
            this.data = data;
        }

        protected override string Uri => "/user/interval/update";

        protected override HttpMethod HttpMethod => HttpMethod.Post;

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["intervalid"] = workoutId.ToString();
            // Name and description both come from the WorkoutUpdateData and are sent as given.
            p["name"] = data.Name;
            p["description"] = data.Description;
        }
    }
}
