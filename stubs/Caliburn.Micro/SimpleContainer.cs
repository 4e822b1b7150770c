// Stand-in for Caliburn.Micro's SimpleContainer: instance, singleton, per-request and handler registrations (optionally keyed),
// lookup by service type and key, and constructor injection through the constructor with the most parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Caliburn.Micro
{
    /// <summary>
    /// Every registration becomes handler delegates kept under a service type and key. Lookups run
    /// the one matching handler. Building an instance resolves each parameter of the public
    /// constructor with the most parameters through the same lookups.
    /// </summary>
    public class SimpleContainer
    {
        private readonly List<Entry> entries = new List<Entry>();
        private readonly object singletonLock = new object();

        // Raised with every instance the container builds (singletons once, per-request instances each time).
        public event Action<object> Activated;

        public void RegisterInstance(Type service, string key, object implementation)
        {
            RegisterHandler(service, key, container => implementation);
        }

        public void RegisterPerRequest(Type service, string key, Type implementation)
        {
            RegisterHandler(service, key, container => container.BuildInstance(implementation));
        }

        public void RegisterSingleton(Type service, string key, Type implementation)
        {
            object singleton = null;
            var created = false;
            RegisterHandler(service, key, container =>
            {
                lock (singletonLock)
                {
                    if (!created)
                    {
                        singleton = container.BuildInstance(implementation);
                        created = true;
                    }
                    return singleton;
                }
            });
        }

        public void RegisterHandler(Type service, string key, Func<SimpleContainer, object> handler)
        {
            lock (entries)
            {
                var entry = entries.FirstOrDefault(e => e.Service == service && e.Key == key);
                if (entry == null)
                {
                    entry = new Entry(service, key);
                    entries.Add(entry);
                }
                entry.Handlers.Add(handler);
            }
        }

        public void UnregisterHandler(Type service, string key)
        {
            lock (entries)
            {
                entries.RemoveAll(e => e.Service == service && e.Key == key);
            }
        }

        public bool HasHandler(Type service, string key)
        {
            return GetEntry(service, key) != null;
        }

        public object GetInstance(Type service, string key)
        {
            var entry = GetEntry(service, key);
            if (entry != null)
            {
                Func<SimpleContainer, object> handler;
                lock (entries)
                {
                    if (entry.Handlers.Count != 1)
                        throw new InvalidOperationException($"{entry.Handlers.Count} handlers are registered for {service}, key '{key}'.");
                    handler = entry.Handlers[0];
                }
                return handler(this);
            }
            if (service == null)
                return null;
            if (service.IsGenericType && service.GetGenericTypeDefinition() == typeof(Func<>))
            {
                var factory = typeof(SimpleContainer).GetMethod(nameof(CreateFactory), BindingFlags.NonPublic | BindingFlags.Instance);
                return factory.MakeGenericMethod(service.GetGenericArguments()[0]).Invoke(this, new object[] { key });
            }
            if (service.IsGenericType && service.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                return ToArray(service.GetGenericArguments()[0], GetAllInstances(service.GetGenericArguments()[0]));
            return null;
        }

        public IEnumerable<object> GetAllInstances(Type service)
        {
            List<Func<SimpleContainer, object>> handlers;
            lock (entries)
            {
                handlers = entries.Where(e => e.Service == service).SelectMany(e => e.Handlers).ToList();
            }
            return handlers.Select(h => h(this)).ToList();
        }

        // Injects registered services into the writable interface-typed properties of an existing object.
        public void BuildUp(object instance)
        {
            var properties = instance.GetType().GetProperties()
                .Where(p => p.CanWrite && p.GetSetMethod() != null && p.PropertyType.IsInterface && p.GetIndexParameters().Length == 0);
            foreach (var property in properties)
            {
                // Each property is filled through GetInstance, so a property type with several
                // handlers throws here. Caliburn.Micro instead injects the first of
                // GetAllInstances and skips properties without a getter.
                var value = GetInstance(property.PropertyType, null);
                if (value != null)
                    property.SetValue(instance, value, null);
            }
        }

        public SimpleContainer Instance<TService>(TService instance)
        {
            RegisterInstance(typeof(TService), null, instance);
            return this;
        }

        public SimpleContainer Singleton<TImplementation>(string key = null)
        {
            RegisterSingleton(typeof(TImplementation), key, typeof(TImplementation));
            return this;
        }

        public SimpleContainer Singleton<TService, TImplementation>(string key = null) where TImplementation : TService
        {
            RegisterSingleton(typeof(TService), key, typeof(TImplementation));
            return this;
        }

        public SimpleContainer PerRequest<TImplementation>(string key = null)
        {
            RegisterPerRequest(typeof(TImplementation), key, typeof(TImplementation));
            return this;
        }

        public SimpleContainer PerRequest<TService, TImplementation>(string key = null) where TImplementation : TService
        {
            RegisterPerRequest(typeof(TService), key, typeof(TImplementation));
            return this;
        }

        public TService GetInstance<TService>(string key = null)
        {
            return (TService)GetInstance(typeof(TService), key);
        }

        public IEnumerable<TService> GetAllInstances<TService>()
        {
            return GetAllInstances(typeof(TService)).Cast<TService>();
        }

        public bool HasHandler<TService>(string key = null)
        {
            return HasHandler(typeof(TService), key);
        }

        protected object BuildInstance(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            object instance;
            if (constructor == null)
            {
                instance = Activator.CreateInstance(type);
            }
            else
            {
                var args = constructor.GetParameters().Select(ResolveParameter).ToArray();
                try
                {
                    instance = constructor.Invoke(args);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    // A constructor that throws surfaces its own exception with its stack trace.
                    // Caliburn.Micro builds through Activator.CreateInstance, whose callers see it
                    // wrapped in TargetInvocationException.
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }
            Activated?.Invoke(instance);
            return instance;
        }

        private object ResolveParameter(ParameterInfo parameter)
        {
            var value = GetInstance(parameter.ParameterType, null);
            if (value == null && parameter.HasDefaultValue)
                return parameter.DefaultValue;
            return value;
        }

        private Entry GetEntry(Type service, string key)
        {
            lock (entries)
            {
                if (service == null)
                    return entries.FirstOrDefault(e => e.Key == key);
                // Even with a key given, the second lookup matches a service registered under
                // other keys or none. Caliburn.Micro falls back to any entry of the service only
                // when the key is null, and otherwise gives null.
                return entries.FirstOrDefault(e => e.Service == service && e.Key == key)
                    ?? entries.FirstOrDefault(e => e.Service == service);
            }
        }

        private Func<T> CreateFactory<T>(string key)
        {
            return () => (T)GetInstance(typeof(T), key);
        }

        private static Array ToArray(Type elementType, IEnumerable<object> items)
        {
            var list = items.ToList();
            var array = Array.CreateInstance(elementType, list.Count);
            for (var i = 0; i < list.Count; i++)
                array.SetValue(list[i], i);
            return array;
        }

        private sealed class Entry
        {
            public readonly Type Service;
            public readonly string Key;
            public readonly List<Func<SimpleContainer, object>> Handlers = new List<Func<SimpleContainer, object>>();

            public Entry(Type service, string key)
            {
                Service = service;
                Key = key;
            }
        }
    }
}
