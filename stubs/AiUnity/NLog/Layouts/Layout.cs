// Stand-in for AiUnity.NLog.Core.Layouts.Layout / SimpleLayout (AiUnity NLog asset): an NLog layout such as
// "${level} ${logger} ${message}", parsed and rendered by NLog (AiUnity layout renderers included).
using AiUnity.NLog.Core.Internal;

namespace AiUnity.NLog.Core.Layouts
{
    public abstract class Layout
    {
        internal Layout(global::NLog.Layouts.Layout nlogLayout)
        {
            NLogLayout = nlogLayout;
        }

        internal global::NLog.Layouts.Layout NLogLayout { get; }

        public string Render(LogEventInfo logEvent)
        {
            return NLogLayout.Render(logEvent.NLogEvent);
        }

        public override string ToString()
        {
            return NLogLayout.ToString();
        }

        public static implicit operator Layout(string text)
        {
            return text == null ? null : new SimpleLayout(text);
        }

        internal static Layout FromNLog(global::NLog.Layouts.Layout nlogLayout)
        {
            return nlogLayout == null ? null : new SimpleLayout(nlogLayout);
        }
    }

    public class SimpleLayout : Layout
    {
        public SimpleLayout(string text) : base(Parse(text))
        {
        }

        internal SimpleLayout(global::NLog.Layouts.Layout nlogLayout) : base(nlogLayout)
        {
        }

        private static global::NLog.Layouts.Layout Parse(string text)
        {
            NLogAdapterRegistry.RegisterLoadedAssemblies();
            return new global::NLog.Layouts.SimpleLayout(text);
        }
    }
}
