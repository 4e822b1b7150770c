/*
 * Holds an access and refresh token pair; validity means only that the string is non-empty, with
 * no expiry check.
 */
namespace Sydenor.Backend.Api.OAuth2
{
    using global::System;

    /// <summary>
    /// Access token
    /// </summary>
    public class OAuth2Token
    {
        public string AccessToken;
        public string RefreshToken;

        public bool IsAccessTokenValid()
        {
            return !string.IsNullOrEmpty(this.AccessToken);
        }

        public bool IsRefreshTokenValid()
        {
            return !string.IsNullOrEmpty(this.RefreshToken);
        }
    }
}
