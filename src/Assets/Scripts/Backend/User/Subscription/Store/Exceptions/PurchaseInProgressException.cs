/*
 * Exception thrown when a purchase or restore starts while a purchase callback is still pending.
 */
using System;

namespace Sydenor.Backend.User.Subscription.Store.Exceptions
{
    public class PurchaseInProgressException : Exception
    {
        public PurchaseInProgressException(string message) : base(message) {}
    }
}
