// Stand-in for Caliburn.Micro's EventAggregatorExtensions: Publish with the usual thread choices.
using System;
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    public static class EventAggregatorExtensions
    {
        public static void PublishOnCurrentThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, action => action());
        }

        public static void PublishOnBackgroundThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, action => Task.Run(action));
        }

        public static void PublishOnUIThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, Execute.OnUIThread);
        }

        public static void BeginPublishOnUIThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, Execute.BeginOnUIThread);
        }
    }
}
