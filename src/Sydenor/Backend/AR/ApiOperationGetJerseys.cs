/*
 * Fetches the jersey catalogue with a GET to /utility/jerseys and turns the JSON array that the
 * base ApiOperation parses into a list of ARJerseyData, one entry per object element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.AR
{
    public class ApiOperationGetJerseys : ApiOperation<IReadOnlyList<ARJerseyData>>
    {
        protected override HttpMethod HttpMethod => HttpMethod.Get;
        protected override string Uri => "/utility/jerseys";

        protected override IReadOnlyList<ARJerseyData> ParseResultArray(IList<object> json)
        {
            // Elements that are not JSON objects are skipped rather than failing, so the list can
            // be shorter than the array; an object response still goes to the base
            // ParseResultObject, which throws.
            return json.OfType<IDictionary<string, object>>().Select(ParseJersey).ToList();
        }

        private static ARJerseyData ParseJersey(IDictionary<string, object> json)
        {
            return new ARJerseyData
            {
                Id = JsonConvertor.GetInt(json, "id"),
                Name = JsonConvertor.GetString(json, "name"),
                TextureUrl = JsonConvertor.GetString(json, "texture_url"),
                ImageUrl = JsonConvertor.GetString(json, "image_url"),
                CareerLevel = JsonConvertor.GetInt(json, "career_level", -1),
                Locked = JsonConvertor.GetBool(json, "locked"),
                GenderMask = JsonConvertor.GetInt(json, "gender_mask"),
            };
        }
    }
}
