using System;
using System.Net.Http;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Api.OAuth2;

namespace Sydenor.Backend.Api
{
    /// <summary>
    /// Obtains the OAuth2 token of the user by the authorization code of a browser login; the OAuth2 client of
    /// <see cref="ApiManager"/> keeps it.
    /// </summary>
    public class ApiGetTokenAuthorizationCode
    {
        private readonly ApiManager apiManager;
        private readonly string redirectUri;
        private readonly string code;

        public ApiGetTokenAuthorizationCode(string redirectUri, string code)
        {
            apiManager = IoC.Get<ApiManager>();
            this.redirectUri = redirectUri;
            this.code = code;
        }

        public async Task<OAuth2Token> SendAsync()
        {
            OAuth2Token token;
            try
            {
                token = await apiManager.GetOAuthClient().GetTokenAuthorizationCodeAsync(redirectUri, code);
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
    }
}
