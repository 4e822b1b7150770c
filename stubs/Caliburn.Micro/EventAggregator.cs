// Stand-in for Caliburn.Micro's event aggregator: IHandle<T> subscribers (held weakly) receive every published message
// whose type is T or derives from / implements T; the caller picks the thread through the marshal action, and a
// subscriber may have its own (e.g. the UI thread's queue) for the messages that the caller does not itself deliver on
// the UI thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Caliburn.Micro
{
    public interface IHandle
    {
    }

    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        bool HandlerExistsFor(Type messageType);
        void Subscribe(object subscriber);
        void Subscribe(object subscriber, Action<Action> marshal);
        void Unsubscribe(object subscriber);
        void Publish(object message, Action<Action> marshal);
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly List<Handler> handlers = new List<Handler>();
        private readonly List<Action<Action>> marshals = new List<Action<Action>>(); // the subscribers' own

        public bool HandlerExistsFor(Type messageType)
        {
            lock (handlers)
            {
                return handlers.Any(h => h.Handles(messageType) && !h.IsDead);
            }
        }

        public void Subscribe(object subscriber) => Subscribe(subscriber, null);

        // With a marshal, the subscriber's handlers run through it (e.g. from the UI thread's queue), whatever thread
        // publishes, for the messages that the publisher does not itself deliver on the UI thread.
        public void Subscribe(object subscriber, Action<Action> marshal)
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            lock (handlers)
            {
                if (!handlers.Any(h => h.Matches(subscriber)))
                    handlers.Add(new Handler(subscriber, marshal));
                if (marshal != null && !marshals.Contains(marshal))
                    marshals.Add(marshal);
            }
        }

        public void Unsubscribe(object subscriber)
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            lock (handlers)
            {
                handlers.RemoveAll(h => h.Matches(subscriber));
            }
        }

        // A caller that delivers on the UI thread itself (PublishOnUIThread, BeginPublishOnUIThread) has every handler run
        // there as it delivers, as Caliburn.Micro does: its caller may rely on them having run when OnUIThread returns.
        // Any other message reaches the subscribers that have their own marshal through it, and so goes to those that
        // are subscribed when the marshal runs it (a list that starts after its screen asked for it still gets the answer).
        public void Publish(object message, Action<Action> marshal)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            if (marshal == null)
                throw new ArgumentNullException(nameof(marshal));
            bool onUIThread = marshal.Equals((Action<Action>)Execute.OnUIThread) || marshal.Equals((Action<Action>)Execute.BeginOnUIThread);
            var messageType = message.GetType();
            // Caliburn.Micro copies its handler list when Publish is called, before the marshal
            // runs. This stub reads the list only when the marshal runs, so a subscriber added or
            // removed in between still counts.
            marshal(() =>
            {
                Notify(messageType, message, h => onUIThread || h.Marshal == null);
                if (onUIThread)
                    return;
                Action<Action>[] own;
                lock (handlers)
                {
                    own = marshals.ToArray();
                }
                foreach (var subscriberMarshal in own)
                    subscriberMarshal(() => Notify(messageType, message, h => h.Marshal == subscriberMarshal));
            });
        }

        // Handles the message by the subscribers that the filter picks among those subscribed now; forgets the collected ones.
        private void Notify(Type messageType, object message, Func<Handler, bool> picks)
        {
            Handler[] toNotify;
            lock (handlers)
            {
                toNotify = handlers.Where(picks).ToArray();
            }
            var dead = toNotify.Where(h => !h.Handle(messageType, message)).ToList();
            if (dead.Count > 0)
            {
                lock (handlers)
                {
                    handlers.RemoveAll(dead.Contains);
                }
            }
        }

        private sealed class Handler
        {
            private static readonly MethodInfo MakeInvokerMethod = typeof(Handler).GetMethod(nameof(MakeInvoker), BindingFlags.NonPublic | BindingFlags.Static);
            private readonly WeakReference reference;
            private readonly List<KeyValuePair<Type, Action<object, object>>> invokers;

            public Handler(object subscriber, Action<Action> marshal)
            {
                Marshal = marshal;
                reference = new WeakReference(subscriber);
                invokers = subscriber.GetType().GetInterfaces()
                    .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandle<>))
                    .Select(i => i.GetGenericArguments()[0])
                    .Select(t => new KeyValuePair<Type, Action<object, object>>(t, (Action<object, object>)MakeInvokerMethod.MakeGenericMethod(t).Invoke(null, null)))
                    .ToList();
            }

            public Action<Action> Marshal { get; }

            public bool IsDead => reference.Target == null;

            public bool Matches(object subscriber)
            {
                return ReferenceEquals(reference.Target, subscriber);
            }

            public bool Handles(Type messageType)
            {
                return invokers.Any(i => i.Key.IsAssignableFrom(messageType));
            }

            // Returns false once the subscriber has been collected.
            public bool Handle(Type messageType, object message)
            {
                var target = reference.Target;
                if (target == null)
                    return false;
                foreach (var invoker in invokers)
                {
                    if (invoker.Key.IsAssignableFrom(messageType))
                        invoker.Value(target, message);
                }
                return true;
            }

            private static Action<object, object> MakeInvoker<TMessage>()
            {
                return (target, message) => ((IHandle<TMessage>)target).Handle((TMessage)message);
            }
        }
    }
}
