/*
 * Sends a GET request to the trainers endpoint and turns the JSON array in the response into a
 * read-only list of trainer records through TrainerDataFactory.
 */
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Device.Trainers
{
    public class ApiOperationGetTrainers : ApiOperation<IReadOnlyList<TrainerData>>
    {
        protected override HttpMethod HttpMethod => HttpMethod.Get;
        protected override string Uri => "/utility/trainers";

        protected override IReadOnlyList<TrainerData> ParseResultArray(IList<object> json)
        {
            return TrainerDataFactory.ParseTrainerList(json);
        }
    }
}
