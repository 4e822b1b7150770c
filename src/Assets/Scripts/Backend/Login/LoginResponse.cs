/*
 * Holds the parameters of an OAuth redirect query and turns a missing code into a single error
 * message.
 */
using System;
using System.Collections.Specialized;
using System.Linq;

namespace Sydenor.Backend.Login
{
    public class LoginResponse
    {
        public string State;

        public string Code;

        public bool RememberMe;

        public string Error;

        public string ErrorDescription;

        /// <summary>
        /// Example: no code, Error "access_denied", no description gives "access_denied"; with both
        /// empty it gives "No code in query.". Any non-empty code gives null, whatever the error
        /// fields hold.
        /// </summary>
        public string GetError()
        {
            if (!string.IsNullOrEmpty(Code))
            {
                return null;
            }

            string error = string.Join(" - ", new[] { Error, ErrorDescription }.Where(s => !string.IsNullOrEmpty(s)));
            if (string.IsNullOrEmpty(error))
            {
                error = "No code in query.";
            }

            return error;
        }

        /// <summary>
        /// A null or empty query gives null. remember_me counts as true only when it is exactly
        /// "1".
        /// </summary>
        public static LoginResponse FromNameValue(NameValueCollection query)
        {
            if (query == null || query.Count <= 0)
            {
                return null;
            }

            return new LoginResponse()
            {
                State = query["state"],
                Code = query["code"],
                RememberMe = query["remember_me"] == "1",
                Error = query["error"],
                ErrorDescription = query["error_description"]
            };
        }
    }
}
