/*
 * Validates the login fields. The password must not be empty, and the username must not be empty
 * or, in e-mail-only mode, must look like an e-mail address. The constructor starts outside
 * e-mail-only mode, and SetLoginWithEmailOnly replaces the username conditions.
 */
using System.Collections.Generic;
using Sydenor.Utils;

namespace Sydenor.UI.Login
{
    public class LoginInputValidator : InputValidator
    {
        public const string EmailPattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";

        public LoginInputValidator()
        {
            List<Condition> passwordConditions = new List<Condition>
            {
                new ConditionPattern(@"^.{1,}$", I18n.Other.Get("passwordMustNotBeEmptyErrorMessage"))
            };

            AddValidation("username", GetUsernameConditions(false));
            AddValidation("password", passwordConditions);
        }

        /// <summary>
        /// Whether the user logs in with the e-mail only, not with the user name.
        /// </summary>
        public void SetLoginWithEmailOnly(bool loginWithEmailOnly)
        {
            UpdateValidation("username", GetUsernameConditions(loginWithEmailOnly));
        }

        private static List<Condition> GetUsernameConditions(bool loginWithEmailOnly)
        {
            if (loginWithEmailOnly)
            {
                return new List<Condition>
                {
                    new ConditionPattern(EmailPattern, I18n.Other.Get("invalidEmailErrorMessage"))
                };
            }

            return new List<Condition>
            {
                new ConditionPattern(@"^.{1,}$", I18n.Other.Get("usernameMustNotBeEmptyErrorMessage"))
            };
        }
    }
}
