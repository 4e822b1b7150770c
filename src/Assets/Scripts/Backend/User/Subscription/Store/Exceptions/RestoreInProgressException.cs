/*
 * Exception thrown when a purchase or restore starts while a restore callback is still pending.
 */
using System;

namespace Sydenor.Backend.User.Subscription.Store.Exceptions
{
    public class RestoreInProgressException : Exception
    {
        public RestoreInProgressException(string message) : base(message) {}
    }
}
