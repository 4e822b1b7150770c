/*
 * Sends an import request for one TrainingPeaks workout id on behalf of a user and parses the
 * reply object into workout data.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Workout;

namespace Sydenor.Backend.TrainingPeaks
{
    public class ApiOperationImportTrainingPeaksWorkout : ApiOperation<WorkoutData>
    {
        private readonly int userId;

        private readonly int wodid;

        public ApiOperationImportTrainingPeaksWorkout(int userId, int wodid)
        {
            this.userId = userId;
            this.wodid = wodid;
        }

        protected override string Uri => "/user/interval/tpwodimport";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["userid"] = userId.ToString();
            p["wodid"] = wodid.ToString();
        }

        protected override WorkoutData ParseResultObject(IDictionary<string, object> json)
        {
            // The workout sits under the "interval" key of the reply; a missing key fails in the
            // dictionary indexer and a non-object value fails the cast, so the import throws
            // rather than returning null.
            return WorkoutDataFactory.ParseWorkout((IDictionary<string, object>) json["interval"]);
        }
    }
}
