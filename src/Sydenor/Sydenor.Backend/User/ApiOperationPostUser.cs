/*
 * Creates an account by posting profile fields to /user/profile and reads back both an OAuth2
 * token pair and the new user's profile into a PostUserData. Sport, country, sex and birth date
 * start from the UserData defaults, and first and last name start null. The fields are public and
 * are read only when SetUpParameters builds the request, so callers can change them after
 * construction.
 */
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;

namespace Sydenor.Backend.User
{
    internal class ApiOperationPostUser : ApiOperation<PostUserData>
    {
        public string UserName;
        public string Email;
        public string Password;
        public int SportId;
        public string CountryId;
        public string Sex;
        public string Firstname;
        public string Lastname;
        public string BirthDate;

        public ApiOperationPostUser(string userName, string email, string password)
        {
            UserName = userName;
            Email = email;
            Password = password;
            SportId = UserData.DefaultSportId;
            CountryId = UserData.DefaultCountryId;
            Sex = UserData.DefaultSex;
            BirthDate = UserData.DefaultBirthDate;
        }

        protected override HttpMethod HttpMethod => HttpMethod.Post;
        protected override string Uri => "/user/profile";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["username"] = UserName;
            p["email"] = Email;
            p["password"] = Password;
            // Sport id is the only numeric field here, so it goes through JsonConvertor.Format to
            // become a string.
            p["sportid"] = JsonConvertor.Format(SportId);
            p["countryid"] = CountryId;
            p["sex"] = Sex;
            p["firstname"] = Firstname;
            p["lastname"] = Lastname;
            p["birthdate"] = BirthDate;
            
            p["subscriptionversion"] = "2";
        }

        protected override PostUserData ParseResultObject(IDictionary<string, object> json)
        {
            var res = new PostUserData();

            // The response holds the tokens under accesstoken, with access_token and refresh_token
            // keys. The profile is under userprofile and is parsed the same way as a plain profile
            // fetch.
            var tokenJson = JsonConvertor.GetJsonObject(json, "accesstoken");
            res.Token = new OAuth2Token()
            {
                AccessToken = JsonConvertor.GetString(tokenJson, "access_token"),
                RefreshToken = JsonConvertor.GetString(tokenJson, "refresh_token"),
            };

            var userJson = JsonConvertor.GetJsonObject(json, "userprofile");
            res.UserData = UserDataFactory.ParseUser(userJson);

            return res;
        }
    }
}
