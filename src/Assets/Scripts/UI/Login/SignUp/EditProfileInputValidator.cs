/*
 * Builds the validation rules for profile editing under the keys nickname, weight and country.
 * Callers supply delegates for the weight bounds and its message, while the nickname and country
 * messages come from I18n when the constructor runs.
 */
using System;
using System.Collections.Generic;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using Sydenor.Utils;

namespace Sydenor.UI.Login.SignUp
{
    public class EditProfileInputValidator : InputValidator
    {
        public EditProfileInputValidator(Func<double> getWeightFrom, Func<double> getWeightTo, Func<string> getErrorMessage)
        {
            // The nickname message is picked once, at construction, according to whether the
            // platform is mobile.
            string nicknameErrorMessage = UIScreenUtil.Platform() == PlatformType.Mobile ?
                I18n.Other.Get("invalidNicknameMobileErrorMessage") : I18n.Other.Get("invalidNicknameErrorMessage");

            List<Condition> nicknameErrorConditions = new List<Condition>
            {
                new ConditionPattern(@"^[a-zA-Z0-9._-]{4,25}$", nicknameErrorMessage)
            };

            List<Condition> weightConditions = new List<Condition>
            {
                new ConditionRange(getWeightFrom, getWeightTo, getErrorMessage)
            };

            List<Condition> countryErrorConditions = new List<Condition>
            {
                new ConditionPattern(@"^.{1,}$", I18n.Other.Get("countryMustNotBeEmptyErrorMessage"))
            };

            AddValidation("nickname", nicknameErrorConditions);
            AddValidation("weight", weightConditions);
            AddValidation("country", countryErrorConditions);
        }
    }
}
