using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using fastJSON;
using PeldaRia.Logging;
using Sydenor.Backend.Http;

namespace Sydenor.Backend.Api
{
    /// <summary>
    /// Operation of the Sydenor REST API with result <typeparamref name="T"/>.
    /// The request goes to <see cref="Uri"/> under the API URL with the parameters of <see cref="SetUpParameters"/>
    /// (in the query string for GET and DELETE, as a form otherwise); the JSON body of a successful response is
    /// the result, parsed by <see cref="ParseResult"/>, the body of an unsuccessful one an <see cref="ApiError"/>.
    /// </summary>
    public abstract class ApiOperation<T>
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        protected readonly ApiManager apiManager;

        private readonly IRetryHttpRequestAsyncPolicy retryPolicy;

        private readonly TimeSpan? timeout;

        /// <param name="apiManager"><c>null</c> for the instance provided by <see cref="IoC"/></param>
        /// <param name="retryPolicy"><c>null</c> to send the request once</param>
        protected ApiOperation(ApiManager apiManager = null, IRetryHttpRequestAsyncPolicy retryPolicy = null)
        {
            this.apiManager = apiManager ?? IoC.Get<ApiManager>();
            this.retryPolicy = retryPolicy;
        }

        protected ApiOperation(TimeSpan timeout)
            : this(null, null)
        {
            this.timeout = timeout;
        }

        /// <summary>
        /// Path of the operation, relative to the API URL.
        /// </summary>
        protected abstract string Uri { get; }

        protected virtual HttpMethod HttpMethod => HttpMethod.Get;

        protected virtual void SetUpParameters(IDictionary<string, string> p)
        {
        }

        /// <summary>
        /// Creates the result from the JSON of the response (<c>null</c> when the response has no body).
        /// </summary>
        protected virtual T ParseResult(object obj)
        {
            if (obj is IDictionary<string, object> jsonObject)
            {
                return ParseResultObject(jsonObject);
            }

            if (obj is IList<object> jsonArray)
            {
                return ParseResultArray(jsonArray);
            }

            throw new ApiWrongResponseException($"API {HttpMethod} {Uri}: unexpected result: {obj ?? "null"}");
        }

        protected virtual T ParseResultObject(IDictionary<string, object> json)
        {
            throw new ApiWrongResponseException($"API {HttpMethod} {Uri}: unexpected object result");
        }

        protected virtual T ParseResultArray(IList<object> json)
        {
            throw new ApiWrongResponseException($"API {HttpMethod} {Uri}: unexpected array result");
        }

        /// <summary>
        /// Exception thrown for the <paramref name="error"/> returned by the API.
        /// </summary>
        protected virtual ApiErrorException GetSpecificException(ApiError error)
        {
            return new ApiErrorException(error);
        }

        /// <summary>
        /// Sends the operation as the logged user.
        /// </summary>
        /// <param name="throwException">if <c>false</c>, a failure is logged and the default value returned</param>
        public Task<T> SendAsync(bool throwException)
        {
            return SendAsync(CancellationToken.None, throwException);
        }

        /// <summary>
        /// Sends the operation as the logged user.
        /// </summary>
        /// <param name="throwException">if <c>false</c>, a failure is logged and the default value returned;
        /// cancellation by <paramref name="token"/> is thrown always</param>
        public Task<T> SendAsync(CancellationToken token = default, bool throwException = false)
        {
            return SendAsync(true, token, throwException);
        }

        /// <summary>
        /// Sends the operation without the access token of the user (sign-in operations).
        /// </summary>
        /// <param name="throwException">if <c>false</c>, a failure is logged and the default value returned</param>
        public Task<T> SendRawAsync(bool throwException)
        {
            return SendAsync(false, CancellationToken.None, throwException);
        }

        private async Task<T> SendAsync(bool authorized, CancellationToken token, bool throwException)
        {
            try
            {
                var parameters = new Dictionary<string, string>();
                SetUpParameters(parameters);

                string content = await SendRequestAsync(parameters, authorized, token).ConfigureAwait(false);
                return Parse(content);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception e) when (!throwException)
            {
                log.Warn(e, $"API: {HttpMethod} {Uri} failed: {e.Message}");
                return default;
            }
        }

        private async Task<string> SendRequestAsync(IDictionary<string, string> parameters, bool authorized,
            CancellationToken token)
        {
            HttpResponseMessage response;
            try
            {
                if (retryPolicy != null)
                {
                    response = await retryPolicy.SendRequest(
                        t => apiManager.SendAsync(CreateRequest(parameters), authorized, t), token).ConfigureAwait(false);
                }
                else
                {
                    response = await apiManager.SendAsync(CreateRequest(parameters), authorized, token).ConfigureAwait(false);
                }
            }
            catch (HttpRequestException e)
            {
                throw new ApiNetworkException(e.Message, e);
            }
            catch (TimeoutException e)
            {
                throw new ApiNetworkException($"API {HttpMethod} {Uri} timed out", e);
            }

            using (response)
            {
                string content = response.Content == null
                    ? null
                    : await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    throw CreateErrorException(response, content);
                }

                return content;
            }
        }

        private HttpRequestMessage CreateRequest(IDictionary<string, string> parameters)
        {
            var set = parameters.Where(p => p.Value != null).ToDictionary(p => p.Key, p => p.Value);
            var uri = apiManager.CreateUri(Uri);
            var method = HttpMethod;

            HttpRequestMessage request;
            if (method == HttpMethod.Get || method == HttpMethod.Delete)
            {
                if (set.Count > 0)
                {
                    uri = new UriBuilder(uri) { Query = HttpUtils.ToQueryString(set) }.Uri;
                }
                request = new HttpRequestMessage(method, uri);
            }
            else
            {
                request = new HttpRequestMessage(method, uri)
                {
                    Content = new FormUrlEncodedContent(set),
                };
            }

            request.AddRequestMessageHeaderAcceptJson();
            if (timeout != null)
            {
                request.SetTimeout(timeout);
            }

            return request;
        }

        private Exception CreateErrorException(HttpResponseMessage response, string content)
        {
            ApiError error = null;
            try
            {
                if (!string.IsNullOrEmpty(content))
                {
                    error = JSON.ToObject<ApiError>(content);
                }
            }
            catch (Exception e)
            {
                log.Warn(e, $"API: {HttpMethod} {Uri} error response is not an API error: {e.Message}");
            }

            if (error == null || (error.Code == 0 && error.Message == null))
            {
                return new ApiWrongResponseException(
                    $"API {HttpMethod} {Uri} failed: {(int)response.StatusCode} {response.ReasonPhrase}");
            }

            return GetSpecificException(error);
        }

        private T Parse(string content)
        {
            object json;
            try
            {
                json = string.IsNullOrEmpty(content) ? null : JSON.Parse(content);
            }
            catch (Exception e)
            {
                throw new ApiWrongResponseException($"API {HttpMethod} {Uri}: response is not JSON", e);
            }

            try
            {
                return ParseResult(json);
            }
            catch (ApiException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ApiWrongResponseException($"API {HttpMethod} {Uri}: cannot parse response: {e.Message}", e);
            }
        }
    }
}
