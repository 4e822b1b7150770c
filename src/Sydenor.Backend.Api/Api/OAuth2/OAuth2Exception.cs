namespace Sydenor.Backend.Api.OAuth2
{
    using global::System;

    /// <summary>
    /// Server vrátil oznámení o chybě OAuth2
    /// </summary>
    public class OAuth2Exception : Exception
    {
        /// <summary>
        /// Also thrown by SendAsync when there is no token at all.
        /// </summary>
        public OAuth2Exception(string message)
        : base(message)
        {
        }
    }

    /// <summary>
    /// Chyba autentizace appky (chybné heslo)
    /// </summary>
    public class OAuth2InvalidClientException : OAuth2Exception
    {
        /// <summary>
        /// Thrown only when a 401 body contains "invalid_client"; OAuth2Client raises InvalidClient
        /// first.
        /// </summary>
        public OAuth2InvalidClientException(string message)
        : base(message)
        {
        }
    }

    /// <summary>
    /// Chyba autorizace uživatele (špatné přihlašovací údaje, ...)
    /// </summary>
    public class OAuth2InvalidGrantException : OAuth2Exception
    {
        /// <summary>
        /// True only when a 401 body also contains "PASSWORD_RESET_REQUIRED"; a 400 invalid_grant
        /// always gives false.
        /// </summary>
        public bool PasswordResetRequired { get; }

        public OAuth2InvalidGrantException(string message, bool resetRequired)
        : base(message)
        {
            this.PasswordResetRequired = resetRequired;
        }
    }
}
