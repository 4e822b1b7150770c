/*
 * Sends a POST to the gateway's features path and turns the reply into a sorted set of feature
 * flags. The reply is a JSON array of strings. The constructor sets a 10-second timeout and
 * chooses the request body from the user id. The base class sends the request and passes the
 * validated response to ParseResponseAsync.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager;
using fastJSON;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Feature
{
    public class FeatureApiGatewayOperation : BaseApiGatewayOperation<SortedSet<FeatureFlag>>
    {
        private const string FeatureUriPath = "/features";

        public FeatureApiGatewayOperation(int userId, CancellationToken cancellationToken = default, HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead) : base(HttpMethod.Post, FeatureUriPath, cancellationToken, completionOption)
        {
            Timeout = TimeSpan.FromSeconds(10);
            AcceptJsonAsResponse = true;

            // A user id of -1 sends an empty JSON object, so the body has no userId. Any other id,
            // e.g. 42, is serialized through the body class.
            if(userId == -1)
                SetJsonBody("{}");
            else
                SetJsonBody(new FeatureApiGatewayOperationBody { UserId = userId });
        }

        protected override async Task<SortedSet<FeatureFlag>> ParseResponseAsync(HttpResponseMessage response)
        {
            return FeatureDataFactory.ParseFeatures(JSON.ToObject<List<string>>(await response.Content.ReadAsStringAsync().ConfigureAwait(false)));
        }

        private class FeatureApiGatewayOperationBody
        {
            [DataMember(Name = "userId")]
            public int UserId;
        }
    }
}
