/*
 * Range rule whose bounds come from functions that are called on every validation; the
 * fixed-bounds constructor wraps its numbers in lambdas.
 */
using System;
using AiUnity.Common.Extensions;
using PeldaRia.Backend.Utils;

namespace Sydenor.Utils
{
    public class ConditionRange : ConditionWithDynamicErrorMessage
    {
        private readonly Func<double> getValueFrom;
        private readonly Func<double> getValueTo;
        
        public ConditionRange(double from, double to, Func<string> getErrorMessageFunc) : base(getErrorMessageFunc)
        {
            getValueFrom     = () => from;
            getValueTo       = () => to;
        }

        public ConditionRange(Func<double> getValueFrom, Func<double> getValueTo, Func<string> getErrorMessageFunc) : base(getErrorMessageFunc)
        {
            this.getValueFrom     = getValueFrom;
            this.getValueTo       = getValueTo;
        }

        public override bool Validate(object value)
        {
            // The value must be a string that ParserUtils.TryParseDouble accepts, or the rule
            // fails. Both bounds are inclusive, so with 0 and 100, "100" passes and "100.5" fails.
            if (!ParserUtils.TryParseDouble((string) value, out double weight)) return false;
            return getValueFrom() <= weight && weight <= getValueTo();
        }
    }
}
