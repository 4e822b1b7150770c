/*
 * Returns the text of the first regex match in the input, or null when the pattern matches
 * nothing.
 */
using System.Text.RegularExpressions;

namespace Sydenor.Backend.Utils {
    public static class RegexUtils {
        public static string FirstMatch(string input, string pattern) {
            MatchCollection matches = Regex.Matches(input, pattern);
            return matches.Count == 0 ? null : matches[0].Value;
        }
    }
}
