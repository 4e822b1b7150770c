/*
 * Uploads a workout file to the user's workouts with a POST, sending the file name and its text
 * content as parameters, with a timeout the caller passes to the base operation. The answer is a
 * JSON object: its interval member is parsed into the imported workout, and its isnew boolean is
 * copied into IsNew.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Workout
{
    /// <summary>
    /// Imports a workout file (ZWO, ERG, MRC...) into the user's workouts.
    /// </summary>
    public class ApiOperationImportWorkout : ApiOperation<WorkoutImportResultData>
    {
        private readonly WorkoutImportRequestData data;

        public ApiOperationImportWorkout(WorkoutImportRequestData data, TimeSpan timeout) : base(timeout)
        {
            this.data = data;
        }

        protected override string Uri => "/user/interval/import";

        protected override HttpMethod HttpMethod => HttpMethod.Post;

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["filename"] = data.FileName;
            p["content"] = data.Content;
        }

        protected override WorkoutImportResultData ParseResultObject(IDictionary<string, object> json)
        {
            return new WorkoutImportResultData
            {
                Workout = WorkoutDataFactory.ParseWorkout(JsonConvertor.GetJsonObject(json, "interval")),
                IsNew = JsonConvertor.GetBool(json, "isnew"),
            };
        }
    }
}
