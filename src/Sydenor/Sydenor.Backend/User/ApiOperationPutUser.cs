/*
 * Sends the given UserData to /user/profile with PUT, flattening its fields into string
 * parameters, and parses the response as a long through JsonConvertor.ParseLong.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.User
{
    internal class ApiOperationPutUser : ApiOperation<long>
    {
        private readonly UserData user;

        public ApiOperationPutUser(UserData user)
        {
            this.user = user ?? throw new ArgumentNullException(nameof(user));
        }

        protected override HttpMethod HttpMethod => HttpMethod.Put;
        protected override string Uri => "/user/profile";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["username"] = user.Username;
            p["email"] = user.Email;
            // Any gender other than Male is sent as female, and any unit system other than Metric
            // is sent as english-US.
            p["sex"] = user.Gender == UserGender.Male ? "male" : "female";
            p["units"] = user.UnitSystem == PeldaRia.Utils.Units.UnitSystem.Metric ? "metric" : "english-US";
            p["weight"] = JsonConvertor.Format(user.Weight);
            p["height"] = JsonConvertor.Format(user.Height);
            p["ftp"] = JsonConvertor.Format(user.Ftp);
            p["countryid"] = user.CountryCode;

            p["skincolor"] = user.SkinColor;
            p["jersey_id"] = JsonConvertor.Format(user.JerseyId);
            p["jersey_color"] = user.JerseyColor;
            
            // Birth date is added only when set, so a null value leaves the birthdate parameter
            // out of the request entirely.
            if (user.BirthDate != null)
                p["birthdate"] = user.BirthDate;
        }

        protected override long ParseResult(object obj)
        {
            return JsonConvertor.ParseLong(obj);
        }
    }
}
