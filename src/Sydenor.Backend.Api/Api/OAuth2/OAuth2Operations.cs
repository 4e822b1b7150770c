/*
 * Builds and sends OAuth2 token requests and reads their answers. The three public grant methods
 * (refresh token, authorization code, password) check their input, build a form and pass it to
 * GetTokenAsync. GetTokenAsync adds the client id, secret and optional scope, posts the form as
 * url-encoded content accepting JSON, and turns the reply into an OAuth2Token. A 401, or a 400
 * carrying invalid_grant, becomes an exception; other failures are logged and return null.
 * SetBearerToken and IsResponseInvalidToken serve clients that attach the token to ordinary API
 * calls.
 */
namespace Sydenor.Backend.Api.OAuth2
{
    using global::System;
    using global::System.Net;
    using global::System.Net.Http;
    using global::System.Net.Http.Headers;
    using global::System.Threading;
    using global::System.Threading.Tasks;
    using global::System.Collections.Generic;

    using global::Sydenor.Backend.Http;
    using global::PeldaRia.Logging;
    using global::PeldaRia.Utils;
    using global::AiUnity.NLog.Core;

    /// <summary>
    /// Konstrukce pro OAuth2
    /// </summary>
    public static class OAuth2Operations
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Sets bearer token to the request.
        /// </summary>
        private static void SetBearerToken(HttpRequestMessage request, string token)
        {
            // Assigning the header replaces any earlier Authorization value, so a reset request
            // can be re-sent with a newer token.
            request.Headers.Authorization = new AuthenticationHeaderValue(OAuth2Constants.AuthBearer, token);
        }

        public static void SetBearerToken(HttpRequestMessage request, OAuth2Token token)
        {
            SetBearerToken(request, token.AccessToken);
        }

        public static async Task<bool> IsResponseInvalidToken(HttpResponseMessage response)
        {
            // Only a 401 can signal an expired token; other statuses return false without reading
            // the body.
            if (response.StatusCode != HttpStatusCode.Unauthorized)
            {
                return false;
            }

            string data = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
            // Matches the quoted text "invalid_token" anywhere in the body. For example,
            // {"error":"invalid_token"} gives true, while a plain-text 401 body gives false.
            return data?.Contains("\"invalid_token\"") == true;
        }

        private static async Task<bool> IsResponseInvalidGrant(HttpResponseMessage response)
        {
            // invalid_grant is looked for only in a 400 that has content.
            if (response.StatusCode != HttpStatusCode.BadRequest || response.Content == null)
            {
                return false;
            }

            string data = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
            return data?.Contains("\"invalid_grant\"") == true;
        }

        /// <summary>
        /// There is no status check here; GetTokenAsync calls this and IsPasswordResetRequired only
        /// for a 401.
        /// </summary>
        private static async Task<bool> IsResponseInvalidAppClient(HttpResponseMessage response)
        {
            string data = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
            return data?.Contains("\"invalid_client\"") == true;
        }

        private static async Task<bool> IsPasswordResetRequired(HttpResponseMessage response)
        {
            string data = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
            return data?.Contains("\"PASSWORD_RESET_REQUIRED\"") == true;
        }

        public static async Task<OAuth2Token> GetTokenRefreshAsync(HttpClient http, OAuth2Config config, string refreshToken)
        {
            // An empty string also throws ArgumentNullException, not ArgumentException.
            if (string.IsNullOrEmpty(refreshToken))
            {
                throw new ArgumentNullException(nameof(refreshToken));
            }

            var form = new Dictionary<string, string>()
            {
                { OAuth2Constants.GrantType, OAuth2Constants.GrantTypeRefreshToken },
                { OAuth2Constants.RefreshToken, refreshToken },
            };

            var token = await GetTokenAsync(http, config, form);

            // When the reply omits refresh_token, the one just sent is copied in so the next
            // refresh still has one. For example, sending R1 and getting back only an access token
            // yields a token holding R1.
            if (token != null && string.IsNullOrEmpty(token.RefreshToken))
            {
                //některé implementace nevrací příslušný atribut, jen pokud se mění refresh_token
                token.RefreshToken = refreshToken;
            }

            return token;

        }

        /// <summary>
        /// Only code is required; redirectUri is passed through unchecked.
        /// </summary>
        public static Task<OAuth2Token> GetTokenAuthorizationCodeAsync(HttpClient http, OAuth2Config config, string redirectUri, string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                throw new ArgumentNullException("code");
            }

            var form = new Dictionary<string, string>()
            {
                { OAuth2Constants.GrantType, OAuth2Constants.GrantTypeAuthorizationCode },
                { OAuth2Constants.RedirectUri, redirectUri },
                { OAuth2Constants.Code, code },
            };

            return GetTokenAsync(http, config, form);
        }

        public static Task<OAuth2Token> GetTokenPasswordAsync(HttpClient http, OAuth2Config config, string username, string password)
        {
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentNullException("username");
            }
            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException("password");
            }

            var form = new Dictionary<string, string>()
            {
                { OAuth2Constants.GrantType, OAuth2Constants.GrantTypePassword },
                { OAuth2Constants.Username, username },
                { OAuth2Constants.Password, password }
            };

            return GetTokenAsync(http, config, form);
        }


        /// <summary>
        /// Adds the client fields into the caller's dictionary; each of the three callers passes a
        /// freshly built one.
        /// </summary>
        private static async Task<OAuth2Token> GetTokenAsync(HttpClient http, OAuth2Config config, IDictionary<string, string> form)
        {
            //vyřízení přihlašovacího formuláře

            form[OAuth2Constants.ClientId] = config.ClientId;
            form[OAuth2Constants.ClientSecret] = config.ClientSecret;

            // An empty or null Scope leaves the scope field out of the form.
            if (!string.IsNullOrEmpty(config.Scope))
            {
                form[OAuth2Constants.Scope] = config.Scope;
            }

            //dotaz na token

            var uri = new Uri(config.ServerUri, config.AccessTokenUri);
            // AccessTokenUri is resolved against ServerUri by relative-URI rules. A base ending in
            // /api/ keeps api in the result, while one ending in /api loses that segment.
            var request = new HttpRequestMessage(HttpMethod.Post, uri);
            request.Content = new FormUrlEncodedContent(form);
            HttpUtils.AddRequestMessageHeaderAcceptJson(request);

            // Only the grant type is logged here, at debug level; the form's password and client
            // secret are not.
            if (log.IsDebugEnabled)
            {
                var grant = form.GetValueOrDefault(OAuth2Constants.GrantType);
                log.Debug($"GetTokenAsync requesting grant: {grant}");
            }

            //odpověď

            HttpResponseMessage response = await http.SendAsync(request).ConfigureAwait(continueOnCapturedContext: false);

            //body mohou být chybové informace - řeší se pomocí výjimek

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Any 401 from the token endpoint throws. invalid_client means the app credentials
                // were rejected. Anything else is treated as a user grant failure, flagged when
                // the body carries PASSWORD_RESET_REQUIRED.
                bool invalidClient = await IsResponseInvalidAppClient(response);
                if (invalidClient)
                {
                    throw new OAuth2InvalidClientException(response.ReasonPhrase);
                }

                bool resetRequired = await IsPasswordResetRequired(response);
                throw new OAuth2InvalidGrantException(response.ReasonPhrase, resetRequired);
            }

            // A 400 carrying invalid_grant is also a grant failure, but without the reset flag.
            if (await IsResponseInvalidGrant(response))
            {
                throw new OAuth2InvalidGrantException(response.ReasonPhrase, false);
            }

            // Other non-200 statuses are logged and give null instead of throwing.
            if (response.StatusCode != HttpStatusCode.OK || response.Content == null)
            {
                log.Warn($"GetTokenAsync request failed: {response.StatusCode} {response.ReasonPhrase}");
                response.Dispose();
                return null;
            }

            //tělo odpovědi

            string content = null;
            IDictionary<string, object> json;
            try
            {
                content = await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
                // A JSON object parses to a dictionary. An array or scalar makes json null, which
                // GetString treats as missing, so the token_type check below returns null.
                json = fastJSON.JSON.Parse(content) as IDictionary<string, object>;
                response.Dispose();
            }
            catch (Exception ex)
            {
                log.Warn(ex, "GetTokenAsync response is not JSON: " + StringUtils.SubstringMax(content, 1000));
                response.Dispose();
                return null;
            }

            string tokenType = JsonConvertor.GetString(json, OAuth2Constants.TokenType);
            // token_type must be Bearer in any letter case. For example, "bearer" passes, while
            // "mac" or a missing value returns null.
            if (!OAuth2Constants.TokenTypeBearer.Equals(tokenType, StringComparison.OrdinalIgnoreCase))
            {
                log.Warn("GetTokenAsync unknown token_type: " + tokenType);
                return null;
            }

            string accessToken = JsonConvertor.GetString(json, OAuth2Constants.AccessToken);
            if (string.IsNullOrEmpty(accessToken))
            {
                log.Warn("GetTokenAsync no access_token returned.");
                return null;
            }

            // refresh_token may be absent and then stays null here; GetTokenRefreshAsync fills it
            // from its request.
            string refreshToken = JsonConvertor.GetString(json, OAuth2Constants.RefreshToken);
            return new OAuth2Token()
            {
                AccessToken = accessToken,
                RefreshToken = refreshToken,
            };

        }


    }
}
