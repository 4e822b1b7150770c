// Stand-in for Caliburn.Micro's event aggregator: IHandle<T> subscribers (held weakly) receive every published message
// whose type is T or derives from / implements T; the caller picks the thread through the marshal action, and a
// subscriber may have its own (e.g. the UI thread).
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

        public bool HandlerExistsFor(Type messageType)
        {
            lock (handlers)
            {
                return handlers.Any(h => h.Handles(messageType) && !h.IsDead);
            }
        }

        public void Subscribe(object subscriber) => Subscribe(subscriber, null);

        // With a marshal, the subscriber's handlers run through it (e.g. on the UI thread), whatever thread publishes.
        public void Subscribe(object subscriber, Action<Action> marshal)
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            lock (handlers)
            {
                if (!handlers.Any(h => h.Matches(subscriber)))
                    handlers.Add(new Handler(subscriber, marshal));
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

        public void Publish(object message, Action<Action> marshal)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            if (marshal == null)
                throw new ArgumentNullException(nameof(marshal));
            Handler[] toNotify;
            lock (handlers)
            {
                toNotify = handlers.ToArray();
            }
            marshal(() =>
            {
                var messageType = message.GetType();
                var dead = toNotify.Where(h => !h.Notify(messageType, message)).ToList();
                if (dead.Count > 0)
                {
                    lock (handlers)
                    {
                        handlers.RemoveAll(dead.Contains);
                    }
                }
            });
        }

        private sealed class Handler
        {
            private static readonly MethodInfo MakeInvokerMethod = typeof(Handler).GetMethod(nameof(MakeInvoker), BindingFlags.NonPublic | BindingFlags.Static);
            private readonly WeakReference reference;
            private readonly List<KeyValuePair<Type, Action<object, object>>> invokers;

            private readonly Action<Action> marshal;

            public Handler(object subscriber, Action<Action> marshal)
            {
                this.marshal = marshal;
                reference = new WeakReference(subscriber);
                invokers = subscriber.GetType().GetInterfaces()
                    .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandle<>))
                    .Select(i => i.GetGenericArguments()[0])
                    .Select(t => new KeyValuePair<Type, Action<object, object>>(t, (Action<object, object>)MakeInvokerMethod.MakeGenericMethod(t).Invoke(null, null)))
                    .ToList();
            }

            public bool IsDead => reference.Target == null;

            public bool Matches(object subscriber)
            {
                return ReferenceEquals(reference.Target, subscriber);
            }

            public bool Handles(Type messageType)
            {
                return invokers.Any(i => i.Key.IsAssignableFrom(messageType));
            }

            // Handles the message through the subscriber's marshal, if any; returns false once the subscriber has been collected.
            public bool Notify(Type messageType, object message)
            {
                if (marshal == null)
                    return Handle(messageType, message);
                if (IsDead)
                    return false;
                marshal(() => Handle(messageType, message));
                return true;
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
