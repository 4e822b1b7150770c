/*
 * Defines a GET request, marked obsolete, for the translation data list at the configured
 * translation data URL, sent on the service-requests queue.
 */
using System;
using System.Net.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using System.Collections.Generic;

namespace Sydenor.Translation
{
    [Obsolete("Use: TranslationsGatewayApiOperation class")]
    public class TranslationsDataRequest : HttpDataRequestBase<IList<LocalazyTranslationData>>
    {
        public TranslationsDataRequest() : base(HttpMethod.Get, AppConfig.TranslationDataUrl, QueueId.ServiceRequests)
        {
        }
    }
}
