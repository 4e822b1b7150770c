namespace Sydenor.Backend.Api.OAuth2
{
    using global::System;

    /// <summary>
    /// Konfigurace OAuth2 klienta
    /// </summary>
    public class OAuth2Config
    {
        /// <summary>
        /// Base for the token endpoint; the Facebook login URL appends "oauth2/authorize" directly,
        /// so ServerUri must end with "/".
        /// </summary>
        public Uri ServerUri;
        /// <summary>
        /// Resolved relative to ServerUri: with a base path of /api, "oauth/token" gives
        /// /oauth/token, while /api/ gives /api/oauth/token.
        /// </summary>
        public string AccessTokenUri;
        public string ClientId;
        /// <summary>
        /// Sent as a form field with every token request.
        /// </summary>
        public string ClientSecret;
        /// <summary>
        /// např: "app read"
        /// </summary>
        public string Scope;
    }
}
