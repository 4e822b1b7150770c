/*
 * Attaches the current bearer token to outgoing requests, and renews it with the refresh token
 * when the access token is empty or the server reports it invalid. SendAsync refreshes before
 * sending when the access token is empty. Otherwise it sends once and, on an invalid_token 401,
 * refreshes and resends the same request once. Both refresh points go through the
 * getRefreshTokenTask field, which wraps GetTokenRefreshAsync. Token is the shared state, replaced
 * by each successful refresh or non-null login grant, and it must be set before SendAsync, which
 * otherwise throws OAuth2Exception.
 */
namespace Sydenor.Backend.Api.OAuth2
{
    using global::System;
    using global::System.Linq;
    using global::System.Net;
    using global::System.Net.Http;
    using global::System.Net.Http.Headers;
    using global::System.Threading;
    using global::System.Threading.Tasks;

    using global::Sydenor.Utils.Threading;
    using global::Sydenor.Backend.Http;
    using global::PeldaRia.Logging;
    using global::PeldaRia.Utils;
    using global::AiUnity.NLog.Core;

    /// <summary>
    /// Klient OAuth2. Používá se k získávání přístupových tokenů a 
    /// připojení tokenu k požadavkům.
    /// </summary>
    public class OAuth2Client
    {
        private readonly HttpClient http;
        private readonly OnlyOneTask<bool> getRefreshTokenTask;

        /// <summary>
        /// Raised from GetTokenRefreshAsync: TokenRefreshed after a new token is stored, and
        /// InvalidGrant and InvalidClient just before the matching exception is rethrown.
        /// </summary>
        public event EventHandler<OAuth2Token> TokenRefreshed;
        public event EventHandler<OAuth2Token> InvalidGrant;
        public event EventHandler<OAuth2Token> InvalidClient;

        public readonly OAuth2Config Config;
        public OAuth2Token Token { get; set; }

        public OAuth2Client(HttpClient http, OAuth2Config config)
        {
            this.http = http ?? throw new ArgumentNullException(nameof(http));
            this.Config = config ?? throw new ArgumentNullException(nameof(config));
            this.getRefreshTokenTask = new OnlyOneTask<bool>(this.GetTokenRefreshAsync);
        }

        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            // Without any token there is nothing to attach or refresh, so this throws rather than
            // returning a 401.
            if (this.Token == null)
            {
                throw new OAuth2Exception("No OAuth token, is the user logged in?");
            }

            // Remembers whether this call already refreshed, so a 401 that comes after a fresh
            // token is returned as is instead of refreshing a second time.
            bool tokenRefreshed = false;
            if (!this.Token.IsAccessTokenValid())
            {
                //token expiroval, zkusí obnovit (nechá se startnout další task, pokud už neběží nějaký)
                tokenRefreshed = await this.getRefreshTokenTask.GetOrInvokeAsync();
                token.ThrowIfCancellationRequested();
                if (!tokenRefreshed)
                {
                    // The refresh gave no token, so a locally built 401 linked to the request is
                    // returned without touching the network; refresh exceptions propagate instead.
                    return this.CreateUnauthorizedResponse(request);
                }
            }

            OAuth2Operations.SetBearerToken(request, this.Token);
            HttpResponseMessage response = await this.SendRawAsync(request, token);
            // Any response other than an invalid_token 401 is returned at once;
            // IsResponseInvalidToken reads the body only for a 401.
            if (tokenRefreshed || !await OAuth2Operations.IsResponseInvalidToken(response))
            {
                return response;
            }

            //vypršel nám token, nechá se spustit nebo se počká na dokončení dalšího tasku obnovy

            tokenRefreshed = await this.getRefreshTokenTask.GetOrInvokeAsync();
            token.ThrowIfCancellationRequested();

            if (!tokenRefreshed)
            {
                // When the refresh fails, the original 401 response is handed back undisposed.
                return response;
            }

            // HttpClient will not send one HttpRequestMessage twice, so the first response is
            // disposed and the request reset before it is re-sent with the new bearer header.
            response.Dispose();
            HttpUtils.ResetRequestMessage(request);
            OAuth2Operations.SetBearerToken(request, this.Token);
            response = await this.SendRawAsync(request, token);
            return response;

        }

        private async Task<HttpResponseMessage> SendRawAsync(HttpRequestMessage request, CancellationToken token)
        {
            return await this.http.SendAsync(request, token).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Stores the token only when the grant returned one; a null result leaves the previous
        /// Token in place.
        /// </summary>
        public async Task<OAuth2Token> GetTokenAuthorizationCodeAsync(string redirectUri, string code)
        {
            OAuth2Token token = await OAuth2Operations.GetTokenAuthorizationCodeAsync(this.http, this.Config, redirectUri, code);
            if (token != null)
            {
                this.Token = token;
            }
            return token;
        }

        public async Task<OAuth2Token> GetTokenPasswordAsync(string username, string password)
        {
            OAuth2Token token = await OAuth2Operations.GetTokenPasswordAsync(this.http, this.Config, username, password);
            if (token != null)
            {
                this.Token = token;
            }

            return token;
        }

        private async Task<bool> GetTokenRefreshAsync()
        {
            //nechá se spustit task na získání tokenu nebo user počká na dokončení běžícího tasku

            OAuth2Token currToken = this.Token;
            try
            {
                // Precondition: Token is non-null, which SendAsync checks before any refresh can
                // start.
                currToken = await OAuth2Operations.GetTokenRefreshAsync(this.http, this.Config, currToken.RefreshToken);
            }
            catch (OAuth2InvalidClientException)
            {
                // Both handlers get the token in use before this refresh attempt; the exception
                // then propagates out of SendAsync.
                this.InvalidClient?.Invoke(this, currToken);
                throw;
            }
            catch (OAuth2InvalidGrantException)
            {
                this.InvalidGrant?.Invoke(this, this.Token);
                throw;
            }

            // Null means the server answered without a usable token (non-200, non-JSON, wrong
            // token_type or no access_token); Token stays unchanged.
            if (currToken == null)
            {
                return false;
            }

            this.Token = currToken;
            this.TokenRefreshed?.Invoke(this, currToken);
            return true;
        }

        private HttpResponseMessage CreateUnauthorizedResponse(HttpRequestMessage request)
        {
            var response = new HttpResponseMessage(HttpStatusCode.Unauthorized);
            response.RequestMessage = request;
            return response;
        }

    }
}
