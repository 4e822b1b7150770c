// Stand-in for Caliburn.Micro's IoC: a static service locator whose delegates the bootstrapper points at its container.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caliburn.Micro
{
    public static class IoC
    {
        public static Func<Type, string, object> GetInstance = (service, key) => throw NotInitialized();
        public static Func<Type, IEnumerable<object>> GetAllInstances = service => throw NotInitialized();
        public static Action<object> BuildUp = instance => throw NotInitialized();

        public static T Get<T>(string key = null)
        {
            return (T)GetInstance(typeof(T), key);
        }

        public static IEnumerable<T> GetAll<T>()
        {
            return GetAllInstances(typeof(T)).Cast<T>();
        }

        private static Exception NotInitialized()
        {
            return new InvalidOperationException("IoC is not initialized.");
        }
    }
}
