/*
 * Base class for typed calls to the API gateway. The constructor builds the request against
 * AppConfig.ApiGatewayUrl plus an endpoint path. Callers then set the body, query parameters,
 * token and timeout. SendAsync applies these settings in InitRequest, queues the request through
 * HttpRequestManager, checks the status and passes the response to ParseResponseAsync. Settings
 * are copied onto the message only in InitRequest, so they must be set before SendAsync. Failures
 * are logged with GetRequestId and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using AiUnity.NLog.Core;
using fastJSON;
using Sydenor.Backend.Api;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Http.RequestManager
{
    public abstract class BaseApiGatewayOperation<T> : HttpRequestOperation
    {
        private const string QueryTemplate = "{0}={1}";
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Used whenever Timeout is left null.
        /// </summary>
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

        public BaseApiGatewayOperation(HttpMethod method, string endpointPath, CancellationToken cancellationToken = default, HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead)
            : base(new HttpRequestMessage(method, HttpUtils.CreateEndpointUri(AppConfig.ApiGatewayUrl, endpointPath)),
                completionOption, cancellationToken)
        {
            QueryParams = new Dictionary<string, string>();
            AcceptJsonAsResponse = true;
        }

        protected void SetJwtToken(string token)
        {
            RequestMessage.SetJwtToken(token);
        }

        protected UriBuilder GetUriBuilder()
        {
            return new UriBuilder(RequestMessage.RequestUri);
        }

        // Request settings
        public TimeSpan? Timeout { get; set; }
        /// <summary>
        /// Applied as the request's JWT only when it is non-empty, and only at InitRequest time.
        /// </summary>
        public string JwtToken { get; set; }
        public bool AcceptJsonAsResponse { get; set; }

        // Query params
        public Dictionary<string, string> QueryParams { get; set; }

        public void AppendQueryParam(string paramName, string paramValue)
        {
            if(string.IsNullOrEmpty(paramName))
                throw new ArgumentNullException(nameof(paramName));

            // Dictionary.Add throws ArgumentException for a name that is already present, so each
            // parameter name can appear only once. A null value is accepted and passed on to URL
            // encoding.
            QueryParams.Add(paramName, paramValue);
        }

        public void AppendQueryParam(string paramName, DateTime? paramValue)
        {
            // Uses the round-trip "o" pattern with invariant culture, so the text does not depend
            // on the device locale. A null date stays null.
            AppendQueryParam(paramName, paramValue?.ToString("o", CultureInfo.InvariantCulture));
        }

        public void AppendQueryParam(string paramName, int? paramValue)
        {
            AppendQueryParam(paramName, paramValue?.ToString(CultureInfo.InvariantCulture));
        }

        public void AppendQueryParam(string paramName, long? paramValue)
        {
            AppendQueryParam(paramName, paramValue?.ToString(CultureInfo.InvariantCulture));
        }

        // Set request body
        public void SetJsonBody(object body)
        {
            // Serializes the object with fastJSON, then sends it as UTF-8 application/json.
            SetJsonBody(JSON.ToJSON(body));
        }

        public void SetJsonBody(string jsonString)
        {
            SetStringBody(jsonString, "application/json");
        }

        public void SetStringBody(string stringValue, string mediaType)
        {
            RequestMessage.Content = new StringContent(stringValue, Encoding.UTF8, mediaType);
        }

        public void SetUrlFormBody(IDictionary<string, string> qParams)
        {
            // The pairs become key=value joined by &, e.g. {a:1, b:2} becomes a=1&b=2, sent as a
            // form body.
            SetStringBody(ConvertToQueryString(qParams), "application/x-www-form-urlencoded");
        }

        // Async request processing
        protected virtual async Task ValidateResponse(HttpResponseMessage response)
        {
            if(response == null)
                throw new ApiWrongResponseException("Request return empty response");

            if(!response.IsSuccessStatusCode)
            {
                // The error body is read before throwing, so the server's message ends up in the
                // exception text when it parses as ApiError. Otherwise the text "unexpected error"
                // is used.
                var error = await TryToParseErrorMessage(response.Content);
                throw new ApiWrongResponseException($"Request to Uri: {RequestMessage.RequestUri} finished by unsuccessful code: {response.StatusCode}, cause: {error?.Message ?? "unexpected error"} ");
            }
        }

        protected virtual async Task<ApiError> TryToParseErrorMessage(HttpContent content)
        {
            try
            {
                string errorMessage = await content.ReadAsStringAsync();

                if(!string.IsNullOrEmpty(errorMessage))
                    return JSON.ToObject<ApiError>(errorMessage);
            }
            catch(Exception e)
            {
                // Parse failures are only logged. Returning null makes ValidateResponse use its
                // fallback text.
                log.Warn(e, "Cannot parse api error message for: {0}", GetRequestId());
            }

            return null;
        }

        /// <summary>
        /// Returns the validated response undisposed, so the caller owns it. Only a validation
        /// failure disposes the response here, because no caller will receive it.
        /// </summary>
        protected async Task<HttpResponseMessage> SendInternalAsync(HttpRequestManager requestManager, QueueId queueId)
        {
            HttpResponseMessage response = null;

            try
            {
                response = await requestManager.AddOperation(this, queueId);

                await ValidateResponse(response);

                return response;
            }
            catch(HttpRequestException e)
            {
                log.Error(e, $"API: {GetRequestId()} operation network disconnected error: " + e.Message);
                throw;
            }
            catch(TaskCanceledException e)
            {
                log.Error(e, $"API: {GetRequestId()} operation cancelled.");
                throw;
            }
            catch(TimeoutException e)
            {
                log.Error(e, $"API: {GetRequestId()} operation timeout.");
                throw;
            }
            catch(ApiWrongResponseException e)
            {
                log.Error(e, "Http {0} response validation error: {1}", GetRequestId(), e.Message);
                response?.Dispose();
                throw;
            }
            catch(Exception e)
            {
                // Any exception not matched above is wrapped in ApiException with the original as
                // the inner exception. This includes an OperationCanceledException that is not a
                // TaskCanceledException.
                log.Error(e, $"API: {GetRequestId()} unknown network error.");
                throw new ApiException("Unknown network error.", e);
            }
        }

        public string GetRequestId()
        {
            return $"{RequestMessage.Method} {RequestMessage.RequestUri}";
        }

        protected string ConvertToQueryString(IDictionary<string, string> queryParams)
        {
            // Keys and values are URL-encoded separately, then the pairs are joined with &, e.g.
            // {page:2, q:abc} gives page=2&q=abc.
            string[] queryArray = queryParams.Select(q => string.Format(QueryTemplate,
                                                                        HttpUtils.UrlEncode(q.Key),
                                                                        HttpUtils.UrlEncode(q.Value)))
                                             .ToArray();

            return (string.Join("&", queryArray));
        }

        private void InitQueryParams()
        {
            // With no parameters, the URI stays exactly as the constructor built it.
            if(QueryParams != null && QueryParams.Any())
            {
                var builder = GetUriBuilder();
                builder.Query = string.Join("&", ConvertToQueryString(QueryParams));

                // Assigning Query replaces any query already on the URI instead of appending to
                // it.
                RequestMessage.RequestUri = builder.Uri;
            }
        }

        protected virtual void InitRequest()
        {
            if(AcceptJsonAsResponse)
            {
                HttpUtils.AddRequestMessageHeaderAcceptJson(RequestMessage);
            }

            // A timeout set by the caller wins; otherwise 30 seconds applies.
            RequestMessage.SetTimeout(Timeout ?? DefaultTimeout);

            // Standard Request configuration
            if(!string.IsNullOrEmpty(JwtToken))
            {
                SetJwtToken(JwtToken);
            }

            InitQueryParams();
        }

        /// <summary>
        /// InitRequest must run before queuing so the settings reach the message. The using block
        /// disposes the response right after parsing, so ParseResponseAsync must read everything it
        /// needs before it returns.
        /// </summary>
        public async Task<T> SendAsync(HttpRequestManager requestManager, QueueId queueId)
        {
            InitRequest();

            using(var response = await SendInternalAsync(requestManager, queueId))
            {
                try
                {
                    return await ParseResponseAsync(response);
                }
                catch (Exception e)
                {
                    var errorMsg = $"Cannot be parsed response for request: {GetRequestId()}, cause : {e.Message}";
                    log.Error(e, errorMsg);
                    // Any parse error becomes ApiWrongResponseException, with the original kept as
                    // the inner exception.
                    throw new ApiWrongResponseException(errorMsg, e);
                }
            }
        }

        protected virtual async Task<T> ParseResponseAsync(HttpResponseMessage response)
        {
            // A missing response or missing content gives default(T), e.g. null for reference
            // types.
            if(response != null)
            {
                if(response.Content != null)
                {
                    return JSON.ToObject<T>(await response.Content.ReadAsStringAsync());
                }
            }

            return default;
        }
    }
}
