/*
 * A validation condition that passes when the value matches a regex compiled once; the value is
 * cast to string, so non-strings throw.
 */
using System.Text.RegularExpressions;

namespace Sydenor.Utils
{
    public class ConditionPattern : Condition
    {
        private readonly Regex regex;

        public ConditionPattern(string pattern, string message) : base(message)
        {
            regex = new Regex(pattern);
        }

        public override bool Validate(object value)
        {
            return regex.IsMatch((string)value);
        }
    }
}
