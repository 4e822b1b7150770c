/*
 * Renders a template in one regex pass, replacing {name} placeholders with values from a
 * dictionary and resolving backslash escapes; a null template returns null, while a null
 * dictionary throws.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PeldaRia.Utils;

namespace Sydenor.Utils
{
    public static class StringTemplate
    {
        private static readonly Dictionary<char, string> EscapeChars = new Dictionary<char, string>
        {
            ['r'] = "\r",
            ['n'] = "\n",
            ['\\'] = "\\",
            ['{'] = "{"
        };

        /// <summary>
        /// The escape alternative is tried first at each position, so "\{x}" yields "{x}" with no
        /// substitution; names may contain letters, digits, underscore, dot and hyphen.
        /// </summary>
        private static readonly Regex RenderExpr = new Regex(@"\\.|{([A-Za-z0-9_.\-]+)}", RegexOptions.Compiled);

        public static string Render(string template, IDictionary<string, object> variables)
        {
            if (template == null)
            {
                return null;
            }

            if (variables == null)
            {
                throw new ArgumentNullException(nameof(variables));
            }

            return RenderExpr.Replace(template, match =>
            {
                switch (match.Value[0])
                {
                    case '\\':
                        // Escapes not in the table, such as "\t", fall through and stay exactly as
                        // written.
                        if (EscapeChars.TryGetValue(match.Value[1], out var escapeChar))
                        {
                            return escapeChar;
                        }

                        break;
                    case '{':
                        var variableName = match.Groups[1].Value;
                        // A name missing from the dictionary keeps its placeholder, e.g. "{speed}"
                        // stays "{speed}"; matching follows the dictionary's own key comparison.
                        if (variables.TryGetValue(variableName, out var variable))
                        {
                            return StringUtils.ToString(variable, null);
                        }

                        break;
                }

                return match.Value;
            });
        }
    }
}
