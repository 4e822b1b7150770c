/*
 * Base class for validation rules: subclasses decide whether a value passes, and the fixed message
 * given at construction is the default error text.
 */
using AiUnity.Common.Extensions;

namespace Sydenor.Utils
{
    public abstract class Condition
    {
        private readonly string message;

        protected Condition(string message = "")
        {
            this.message = message;
        }

        public abstract bool Validate(object value);

        public virtual string GetErrorMessage()
        {
            return message;
        }
    }
}
