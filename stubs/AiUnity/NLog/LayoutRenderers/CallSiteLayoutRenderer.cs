// Stand-in for AiUnity.NLog.Core.LayoutRenderers.CallSiteLayoutRenderer (AiUnity NLog asset): renders the event's call site
// (Class.Method, optionally with file and line) through NLog's ${callsite}.
using System.Text;

namespace AiUnity.NLog.Core.LayoutRenderers
{
    public class CallSiteLayoutRenderer : LayoutRenderer
    {
        private global::NLog.LayoutRenderers.CallSiteLayoutRenderer renderer;

        public bool FileName { get; set; }

        protected internal override void InitializeLayoutRenderer()
        {
            renderer = new global::NLog.LayoutRenderers.CallSiteLayoutRenderer { FileName = FileName };
        }

        protected internal override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            builder.Append(renderer.Render(logEvent.NLogEvent));
        }
    }
}
