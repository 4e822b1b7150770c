// Stand-in for AiUnity.NLog.Core.LayoutRenderers.LayoutRenderer / LayoutRendererAttribute (AiUnity NLog asset). A renderer
// named by the attribute is registered with NLog through an adapter (see NLogAdapterRegistry), so ${name} works in layouts.
using System;
using System.Text;

namespace AiUnity.NLog.Core.LayoutRenderers
{
    // Names the renderer for ${name}; the second argument is accepted and not used.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class LayoutRendererAttribute : Attribute
    {
        public LayoutRendererAttribute(string name, bool isAmbient = false)
        {
            Name = name;
            IsAmbient = isAmbient;
        }

        public string Name { get; }
        public bool IsAmbient { get; }
    }

    public abstract class LayoutRenderer
    {
        private readonly object sync = new object();
        private volatile bool initialized;

        public string Render(LogEventInfo logEvent)
        {
            Initialize();
            var builder = new StringBuilder();
            Append(builder, logEvent);
            return builder.ToString();
        }

        protected internal virtual void InitializeLayoutRenderer()
        {
        }

        protected internal abstract void Append(StringBuilder builder, LogEventInfo logEvent);

        // NLog initializes (again, after a reload) through force; a renderer used on its own initializes once.
        internal void Initialize(bool force = false)
        {
            if (force || !initialized)
            {
                lock (sync)
                {
                    if (force || !initialized)
                    {
                        InitializeLayoutRenderer();
                        initialized = true;
                    }
                }
            }
        }
    }
}
