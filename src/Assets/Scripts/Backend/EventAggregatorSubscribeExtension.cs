namespace Caliburn.Micro
{
    public static class EventAggregatorSubscribeExtension
    {
        /// <summary>
        /// Subscribes the object to the event aggregator from the UI thread, without waiting for it; its handlers run
        /// on the UI thread, whatever thread publishes the message.
        /// </summary>
        public static void SubscribeBeginOnUIThread(this IEventAggregator eventAggregator, object subscriber)
        {
            Execute.BeginOnUIThread(() => eventAggregator.Subscribe(subscriber, handle => handle.OnUIThreadAsync()));
        }
    }
}
