/*
 * Exception thrown when a purchase or restore is attempted before the store controller is set.
 */
using System;

namespace Sydenor.Backend.User.Subscription.Store.Exceptions
{
    public class PurchaseNotInitializedException : Exception
    {
        public PurchaseNotInitializedException(string message) : base(message) { }
    }
}
