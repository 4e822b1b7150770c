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

        public Task<OAuth2Token> SendAsync()
        {
            return apiManager.GetTokenAsync(client => client.GetTokenAuthorizationCodeAsync(redirectUri, code));
        }
    }
}
