/*
 * Registers three named input validations for sign-up: the email must match the shared login email
 * pattern, the password must have at least one character, and the confirmation must equal the
 * password. Each failure message is looked up through I18n.
 */
using System;
using System.Collections.Generic;
using Sydenor.Utils;

namespace Sydenor.UI.Login.SignUp
{
    public class SignupInputValidator : InputValidator
    {
        public SignupInputValidator(Func<string> getPassword)
        {
            List<Condition> emailConditions = new List<Condition>
            {
                new ConditionPattern(LoginInputValidator.EmailPattern, I18n.Other.Get("invalidEmailErrorMessage"))
            };

            List<Condition> passwordConditions = new List<Condition>
            {
                new ConditionPattern(@"^.{1,}$", I18n.Other.Get("passwordMustNotBeEmptyErrorMessage"))
            };

            List<Condition> confirmPasswordConditions = new List<Condition>
            {
                new ConditionEqual(() => getPassword().Trim(), I18n.Other.Get("passwordsDoNotMatchErrorMessage"))
            };

            AddValidation("email", emailConditions);
            AddValidation("password", passwordConditions);
            AddValidation("confirmPassword", confirmPasswordConditions);
        }
    }
}
