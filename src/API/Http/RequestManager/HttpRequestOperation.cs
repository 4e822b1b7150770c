/*
 * Wraps one HttpRequestMessage with its completion option and cancellation token, so a queue can
 * send it later on the HttpClient it chooses.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http.RequestManager
{
    public class HttpRequestOperation : IRequestOperation
    {
        private readonly HttpCompletionOption completionOption;

        public HttpRequestOperation(HttpRequestMessage requestMessage,
                                    HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
                                    CancellationToken cancellationToken = default)
        {
            RequestMessage = requestMessage;
            this.completionOption = completionOption;
            CancellationToken = cancellationToken;
        }

        public CancellationToken CancellationToken { get; }

        protected HttpRequestMessage RequestMessage { get; }

        public bool IsCancelled => CancellationToken.IsCancellationRequested;

        public Func<HttpResponseMessage, Task> ResponseDelegate { get; set; }

        /// <summary>
        /// The request message is disposed after the send, whether it succeeds or fails, so an
        /// operation can be sent only once. The response is returned undisposed and belongs to the
        /// caller.
        /// </summary>
        public async Task<HttpResponseMessage> SendAsync(HttpClient httpClient)
        {
            try
            {
                var response = await httpClient.SendAsync(RequestMessage, completionOption, CancellationToken);

                RequestMessage?.Dispose();

                // Runs the optional ResponseDelegate before returning. An exception from the
                // delegate goes to the catch and propagates.
                if(ResponseDelegate != null)
                    await ResponseDelegate(response);

                return response;
            }
            catch
            {
                RequestMessage?.Dispose();
                throw;
            }
        }
    }
}
