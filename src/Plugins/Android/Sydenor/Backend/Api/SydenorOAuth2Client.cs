namespace Sydenor.Backend.Api
{
    using global::System.Net.Http;
    using Sydenor.Backend.Api.OAuth2;

    /// <summary>
    /// Klient OAuth2 pro Sydenor. Přidává ID uživatele.
    /// </summary>
    public class SydenorOAuth2Client : OAuth2Client
    {

        /// <summary>
        /// UserId is never set here; it stays 0 until a caller assigns it.
        /// </summary>
        public SydenorOAuth2Client(HttpClient http, OAuth2Config config)
        : base(http, config)
        {
        }

        /// <summary>
        /// Holds the user's ID next to the OAuth2 token this client inherits.
        /// </summary>
        public int UserId { get; set; }

    }
}
