namespace Caliburn.Micro
{
    public static class EventAggregatorSubscribeExtension
    {
        /// <summary>
        /// Subscribes the object to the event aggregator from the UI thread, without waiting for it.
        /// </summary>
        public static void SubscribeBeginOnUIThread(this IEventAggregator eventAggregator, object subscriber)
        {
            Execute.BeginOnUIThread(() => eventAggregator.Subscribe(subscriber));
        }
    }
}
