/*
 * Posts the user id as a JSON body to the feature flag endpoint, queued on the service-request
 * queue with a ten second timeout, and turns the JSON list of strings in the reply into a sorted
 * set of feature flags. Every failure path, whether a thrown exception, a non-success status or a
 * body that cannot be parsed, returns null rather than throwing, so callers must treat null as no
 * flags fetched. Transport failures are logged only when debug logging is on, while parse failures
 * are always logged as errors.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using fastJSON;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Feature
{
    [Obsolete("Instance of this request use FeatureApiGatewayOperation")]
    public class FeatureFlagsRequest
    {
        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        private readonly HttpRequestManager requestManager;
        private readonly int userId;

        /// <summary>
        /// Debug output needs both the logger's debug level and the common config's debug switch to
        /// be on.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && MPCommon.Config.Debug;

        public FeatureFlagsRequest(HttpRequestManager requestManager, int userId)
        {
            this.userId = userId;
            this.requestManager = requestManager;
        }

        public async Task<SortedSet<FeatureFlag>> SendAsync(CancellationToken token)
        {
            IDictionary<string, string> request = new Dictionary<string, string>
            {
                {"userId", $"{userId}"}
            };
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, AppConfig.FeatureFlagUrl)
            {
                Content = new StringContent(JSON.ToJSON(request), Encoding.UTF8, "application/json")
            };
            httpRequestMessage.SetTimeout(TimeSpan.FromSeconds(10));
            httpRequestMessage.AddRequestMessageHeaderAcceptJson();

            string content;
            try
            {
                var response = await requestManager.AddOperation(new HttpRequestOperation(httpRequestMessage, token: token), QueueId.ServiceRequests);

                // Content stays null when the response carries no body.
                content = response.Content != null ? await response.Content.ReadAsStringAsync().ConfigureAwait(false): null;

                if (Debug)
                {
                    log.Debug($"API: {GetLogString()} response: [{response.StatusCode}] " + content.SubstringMax(1000));
                }

                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                if (Debug)
                {
                    log.Debug(ex, $"API: {GetLogString()} failed: {ex.Message}");
                }

                return null;
            }

            // Parsing sits in its own try so a malformed body is logged as an error instead of
            // being hidden behind the debug-only transport logging.
            try
            {
                var parseResult = JSON.ToObject<List<string>>(content);
                return FeatureDataFactory.ParseFeatures(parseResult);
            }
            catch (Exception ex)
            {
                log.Error(ex, $"API: {GetLogString()} not a JSON response: " + content.SubstringMax(1000));
                return null;
            }
        }

        private string GetLogString()
        {
            return $"{HttpMethod.Post} {AppConfig.FeatureFlagUrl}";
        }
    }
}
