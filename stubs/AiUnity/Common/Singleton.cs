// Stand-in for AiUnity.Common.Patterns.Singleton<T> (AiUnity.Common asset): one lazily created instance per type.
using System;

namespace AiUnity.Common.Patterns
{
    public class Singleton<T> where T : class
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() => (T)Activator.CreateInstance(typeof(T), true));

        public static T Instance => instance.Value;
    }
}
