/*
 * Converts each string of a JSON array with FeatureFlagHelper.ParseFlag and collects the results
 * into a sorted set.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Feature
{
    internal static class FeatureDataFactory
    {
        public static SortedSet<FeatureFlag> ParseFeatures(IEnumerable<string> jsonArray)
        {
            return JsonConvertor.ParseToSortedSet<string, FeatureFlag>(jsonArray, FeatureFlagHelper.ParseFlag);
        }
    }
}
