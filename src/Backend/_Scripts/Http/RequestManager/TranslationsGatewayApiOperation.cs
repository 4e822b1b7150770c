/*
 * Defines a GET gateway operation on the localization-resources path whose response is read as a
 * list of LocalazyTranslationData. The constructor passes method, path, cancellation token and
 * completion option to the base class, then sets a ten-second timeout and asks for a JSON
 * response.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Translation
{
    public class TranslationsGatewayApiOperation : BaseApiGatewayOperation<List<LocalazyTranslationData>>
    {
        private const string TranslationsUriPath = "/localization-resources";
        public TranslationsGatewayApiOperation(CancellationToken cancellationToken = default,
            HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead)
            : base(HttpMethod.Get, TranslationsUriPath, cancellationToken, completionOption)
        {
            Timeout = TimeSpan.FromSeconds(10);
            AcceptJsonAsResponse = true;
        }
    }
}
