/*
 * Adds a workout to the user's favourites or removes it, through a single endpoint; the HTTP
 * method carries the choice, and the workout id goes in intervalid.
 */
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;
using Sydenor.Backend.Route;

namespace Sydenor.Backend.Workout
{
    public class ApiOperationFavouriteWorkout : ApiOperation
    {
        private readonly int workoutId;
        private readonly OperationFavouriteType type;

        public ApiOperationFavouriteWorkout(int workoutId, OperationFavouriteType type)
        {
            this.workoutId = workoutId;
            this.type = type;
        }

        protected override string Uri => "/user/interval/favourite";

        /// <summary>
        /// PUT only for Add; any other OperationFavouriteType value sends DELETE.
        /// </summary>
        protected override HttpMethod HttpMethod => type == OperationFavouriteType.Add ? HttpMethod.Put : HttpMethod.Delete;

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["intervalid"] = workoutId.ToString();
        }
    }
}
