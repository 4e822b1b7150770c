using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Api.OAuth2;

namespace Sydenor.Backend.Api
{
    /// <summary>
    /// Obtains the OAuth2 token of the user by user name and password; the OAuth2 client of <see cref="ApiManager"/>
    /// keeps it.
    /// </summary>
    public class ApiGetTokenPassword
    {
        private readonly ApiManager apiManager;
        private readonly string username;
        private readonly string password;

        public ApiGetTokenPassword(string username, string password)
        {
            apiManager = IoC.Get<ApiManager>();
            this.username = username;
            this.password = password;
        }

        public Task<OAuth2Token> SendAsync()
        {
            return apiManager.GetTokenAsync(client => client.GetTokenPasswordAsync(username, password));
        }
    }
}
