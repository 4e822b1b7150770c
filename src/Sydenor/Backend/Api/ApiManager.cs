using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using JetBrains.Annotations;
using PeldaRia.Logging;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Http;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Api
{
    /// <summary>
    /// Access to the Sydenor REST API (<see cref="AppConfig.ApiUrl"/>): the HTTP client and the OAuth2 client
    /// holding the tokens of the logged user.
    /// </summary>
    [UsedImplicitly]
    public class ApiManager
    {
        private const string AccessTokenUri = "oauth2/token";
        private const string ClientId = "sydenor_app";
        private const string ClientSecret = "<OAUTH2_CLIENT_SECRET>";
        private const string Scope = "app";

        private static readonly NLogger log = SydenorLogger.GetLogger();

        private readonly HttpClient http;
        private readonly SydenorOAuth2Client oauthClient;
        private readonly IEventAggregator messenger;

        // refresh token of the logged user known to the application
        private string refreshToken;

        public readonly OAuth2Config Config;

        public ApiManager(IHttpClientFactory httpClientFactory, IEventAggregator messenger)
        {
            this.messenger = messenger;

            Config = new OAuth2Config
            {
                ServerUri = AppConfig.ApiUrl,
                AccessTokenUri = AccessTokenUri,
                ClientId = ClientId,
                ClientSecret = ClientSecret,
                Scope = Scope,
            };

            http = httpClientFactory.CreateWithUA();
            oauthClient = new SydenorOAuth2Client(http, Config);
            oauthClient.TokenRefreshed += OAuthClient_TokenRefreshed;
            oauthClient.InvalidGrant += OAuthClient_InvalidGrant;
            oauthClient.InvalidClient += OAuthClient_InvalidClient;
        }

        public SydenorOAuth2Client GetOAuthClient()
        {
            return oauthClient;
        }

        /// <summary>
        /// Sets the logged user, whose tokens the OAuth2 client holds.
        /// </summary>
        /// <summary>
        /// Requests a token from the OAuth2 client, with its network and empty-answer failures as API exceptions.
        /// </summary>
        public async Task<OAuth2Token> GetTokenAsync(Func<SydenorOAuth2Client, Task<OAuth2Token>> request)
        {
            OAuth2Token token;
            try
            {
                token = await request(GetOAuthClient());
            }
            catch (HttpRequestException e)
            {
                throw new ApiNetworkException(e.Message, e);
            }
            catch (TimeoutException e)
            {
                throw new ApiNetworkException("API token request timed out", e);
            }

            if (token == null)
            {
                throw new ApiWrongResponseException("API returned no token");
            }

            return token;
        }

        public void SetUserId(int userId)
        {
            oauthClient.UserId = userId;
            refreshToken = oauthClient.Token?.RefreshToken;
        }

        /// <summary>
        /// Logs the user in with a remembered refresh token; the access token is obtained with the first request.
        /// </summary>
        public void LoginRemembered(string refreshToken, int userId)
        {
            oauthClient.Token = new OAuth2Token
            {
                RefreshToken = refreshToken,
            };
            oauthClient.UserId = userId;
            this.refreshToken = refreshToken;
        }

        public void Logout()
        {
            oauthClient.Token = null;
            oauthClient.UserId = 0;
            refreshToken = null;
        }

        /// <summary>
        /// Endpoint <paramref name="path"/> of the API.
        /// </summary>
        internal Uri CreateUri(string path)
        {
            return new Uri(Config.ServerUri, path);
        }

        /// <summary>
        /// Sends the request, with the access token of the logged user if <paramref name="authorized"/>.
        /// </summary>
        internal Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, bool authorized, CancellationToken token)
        {
            if (authorized)
            {
                return oauthClient.SendAsync(request, token);
            }

            return http.SendAsync(request, token);
        }

        private void OAuthClient_TokenRefreshed(object sender, OAuth2Token token)
        {
            if (token.RefreshToken == refreshToken)
            {
                return;
            }

            refreshToken = token.RefreshToken;
            log.Info($"API: refresh token changed for user {oauthClient.UserId}");
            messenger.BeginPublishOnUIThread(new ApiRefreshTokenChangedMessage(oauthClient.UserId, token.RefreshToken));
        }

        private void OAuthClient_InvalidGrant(object sender, OAuth2Token token)
        {
            log.Warn($"API: refresh token refused for user {oauthClient.UserId}");
            messenger.BeginPublishOnUIThread(new ApiForceLogoutMessage(oauthClient.UserId, false));
        }

        private void OAuthClient_InvalidClient(object sender, OAuth2Token token)
        {
            log.Warn($"API: client refused, user {oauthClient.UserId}");
            messenger.BeginPublishOnUIThread(new ApiForceLogoutMessage(oauthClient.UserId, true));
        }
    }
}
