/*
 * Sends a request to a fixed URL through the shared request queues and deserializes the JSON reply
 * with Newtonsoft. Each SendAsync builds a new message with a 10-second timeout and a JSON Accept
 * header, so one instance can be sent many times. Every failure path returns default(T) instead of
 * throwing.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using MPCommon;
using Newtonsoft.Json;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Http.RequestManager
{
    /// <summary>
    /// Base class for defining new API endpoints.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class HttpDataRequestBase<T>
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        private static bool Debug => log.IsDebugEnabled && Config.Debug;

        private readonly HttpRequestManager requestManager;
        private readonly HttpMethod httpMethod;
        private readonly Uri apiUrl;
        private readonly QueueId requestQueueId;
        
        public HttpDataRequestBase(HttpMethod httpMethod, Uri apiUrl, QueueId requestQueueId)
        {
            // The request manager is taken from the IoC container at construction, so it must be
            // registered before any instance is created.
            requestManager = IoC.Get<HttpRequestManager>();
            this.httpMethod = httpMethod;
            this.apiUrl = apiUrl;
            this.requestQueueId = requestQueueId;
        }

        public async Task<T> SendAsync(CancellationToken token)
        {
            var request = new HttpRequestMessage(httpMethod, apiUrl);
            request.SetTimeout(TimeSpan.FromSeconds(10));
            HttpUtils.AddRequestMessageHeaderAcceptJson(request);
            
            string json;

            try
            {
                var response = await requestManager.AddOperation(new HttpRequestOperation(request, HttpCompletionOption.ResponseContentRead, token), requestQueueId);
                json = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (Debug)
                {
                    log.Debug($"API: {GetLogString()} response: [{response.StatusCode}] " + StringUtils.SubstringMax(json, 1000));
                }

                // A non-success status or missing content returns default(T) here. Only the body
                // of a successful response reaches parsing.
                if (!response.IsSuccessStatusCode || json == null)
                {
                    return default;
                }
            }
            catch (Exception ex)
            {
                // Network errors, cancellation and timeouts are all swallowed here. They are
                // logged only when debug logging is on.
                if (Debug)
                {
                    log.Debug(ex, $"API: {GetLogString()} failed: {ex.Message}");
                }

                return default;
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex)
            {
                // Invalid JSON is logged as an error even without debug logging, then default(T)
                // is returned.
                log.Error(ex, $"API: {GetLogString()} not a JSON response: " + StringUtils.SubstringMax(json, 1000));

                return default;
            }
        }
        
        private string GetLogString()
        {
            return $"{httpMethod} {apiUrl}";
        }
    }
}
