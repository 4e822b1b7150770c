/*
 * Requests the challenge list from /challenges/list and parses the JSON array response into
 * ChallengeData records through ChallengeDataFactory.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Challenge
{
    public class ApiOperationChallengeList : ApiOperation<List<ChallengeData>>
    {
        protected override string Uri => "/challenges/list";

        public ApiOperationChallengeList() : base(null) { }

        protected override List<ChallengeData> ParseResultArray(IList<object> json)
        {
            return ChallengeDataFactory.ParseChallenges(json);
        }
    }
}
