/*
 * Sends a POST to /challenges/register naming the challenge to sign up for; the operation has no
 * parsed result type.
 */
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Challenge
{
    public class ApiOperationChallengeRegister : ApiOperation
    {
        protected override string Uri => "/challenges/register";

        protected override HttpMethod HttpMethod => HttpMethod.Post;

        private int id;

        public ApiOperationChallengeRegister(int id) : base(null)
        {
            this.id = id;
        }

        /// <summary>
        /// The id is sent as its decimal string form under the "challengeid" parameter.
        /// </summary>
        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["challengeid"] = id.ToString();
        }
    }
}
