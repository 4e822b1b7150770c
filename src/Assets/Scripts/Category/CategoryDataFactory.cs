/*
 * Turns JSON from the API into CategoryData lists by reading each object's id, name, picture and
 * two suitability flags by lowercase key.
 */
using System.Collections.Generic;
using PeldaRia.Utils;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Category
{
    public static class CategoryDataFactory
    {
        private static readonly List<CategoryData>
            EmptyCategoriesList = new List<CategoryData>();

        private static CategoryData ParseCategory(IDictionary<string, object> json)
        {
            // Missing keys fall back to id 0 and false flags; the "picture" key fills PictureUrl.
            return new CategoryData
            {
                Id = JsonConvertor.GetInt(json, "id", 0),
                Name = JsonConvertor.GetString(json, "name"),
                PictureUrl = JsonConvertor.GetString(json, "picture"),
                SuitableForCycling = JsonConvertor.GetBool(json, "suitableforcycling", false),
                SuitableForRunning = JsonConvertor.GetBool(json, "suitableforrunning", false),
            };
        }

        public static IReadOnlyList<CategoryData> ParseCategoryList(IEnumerable<object> json)
        {
            // A null input returns one shared empty list, which callers must not modify.
            return json != null ? JsonConvertor.ParseList(json, ParseCategory) : EmptyCategoriesList;
        }
    }
}
