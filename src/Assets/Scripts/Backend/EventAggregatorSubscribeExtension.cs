namespace Caliburn.Micro
{
    public static class EventAggregatorSubscribeExtension
    {
        /// <summary>
        /// Subscribes the object to the event aggregator at once, so that it gets the answer to a request sent just
        /// before. Its handlers run on the UI thread: a message published for the UI thread (PublishOnUIThread,
        /// BeginPublishOnUIThread) as it is delivered there, any other from the UI thread's queue, whatever thread
        /// publishes it, and so never inside the call that publishes it.
        /// </summary>
        public static void SubscribeBeginOnUIThread(this IEventAggregator eventAggregator, object subscriber)
        {
            eventAggregator.Subscribe(subscriber, handle => handle.BeginOnUIThread());
        }
    }
}
