using System;
using Caliburn.Micro;

namespace Sydenor.Backend
{
    /// <summary>
    /// Base of the objects that handle messages of the <see cref="IEventAggregator"/> (<see cref="IHandle{TMessage}"/>);
    /// they are unsubscribed when disposed.
    /// </summary>
    public abstract class EventAggregatorSubscriber : IDisposable
    {
        protected readonly IEventAggregator messenger;

        private bool disposed;

        /// <param name="messenger">Event aggregator, or <c>null</c> to use the one provided by <see cref="IoC"/></param>
        /// <param name="subscribeNow">Subscribe this object to the event aggregator at once</param>
        protected EventAggregatorSubscriber(IEventAggregator messenger = null, bool subscribeNow = false)
        {
            this.messenger = messenger ?? IoC.Get<IEventAggregator>();
            if (subscribeNow)
            {
                this.messenger.Subscribe(this);
            }
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            messenger.Unsubscribe(this);
            DoDisposeManaged();
            DoDisposeUnmanaged();
        }

        protected virtual void DoDisposeManaged()
        {
        }

        protected virtual void DoDisposeUnmanaged()
        {
        }
    }
}
