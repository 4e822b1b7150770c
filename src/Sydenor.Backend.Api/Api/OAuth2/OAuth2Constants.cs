/*
 * Holds the OAuth2 form field names, grant type values and token type names used to build token
 * requests and read token responses.
 */
namespace Sydenor.Backend.Api.OAuth2
{
    using global::System;
    using global::System.Security.Principal;

    internal class OAuth2Constants
    {
        public const string Scope = "scope";
        public const string ResponseType = "response_type";
        public const string ClientId = "client_id";
        public const string ClientSecret = "client_secret";
        public const string RedirectUri = "redirect_uri";
        public const string State = "state";
        public const string Code = "code";
        public const string Username = "username";
        public const string Password = "password";
        public const string GrantType = "grant_type";

        /// <summary>
        /// Values sent under grant_type. GrantTypePassword matches the Password field name, and
        /// GrantTypeRefreshToken matches RefreshToken, but each plays a different role in the form.
        /// </summary>
        public const string GrantTypeAuthorizationCode = "authorization_code";
        public const string GrantTypePassword = "password";
        public const string GrantTypeClientCredentials = "client_credentials";
        public const string GrantTypeRefreshToken = "refresh_token";

        /// <summary>
        /// TokenTypeBearer is compared case-insensitively against the response token_type, while
        /// AuthBearer is the scheme written into the Authorization header.
        /// </summary>
        public const string TokenType = "token_type";
        public const string TokenTypeBearer = "Bearer";
        public const string AccessToken = "access_token";
        public const string RefreshToken = "refresh_token";
        public const string ExpiresIn = "expires_in";
        public const string AuthBearer = "Bearer";
    }
}
