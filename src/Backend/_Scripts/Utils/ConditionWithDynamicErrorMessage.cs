/*
 * Base class for rules whose error text is worked out on request. The constructor rejects a null
 * function and passes an empty fixed message. GetErrorMessage calls the function each time.
 */
using System;
using AiUnity.Common.Extensions;

namespace Sydenor.Utils
{
    public abstract class ConditionWithDynamicErrorMessage : Condition
    {
        private readonly Func<string> getErrorMessageFunc;

        protected ConditionWithDynamicErrorMessage(Func<string> getErrorMessageFunc) : base("")
        {
            if (getErrorMessageFunc == null) throw new ArgumentNullException("Missing error message function");
            this.getErrorMessageFunc = getErrorMessageFunc;
        }

        public override string GetErrorMessage()
        {
            return getErrorMessageFunc();
        }
    }
}
