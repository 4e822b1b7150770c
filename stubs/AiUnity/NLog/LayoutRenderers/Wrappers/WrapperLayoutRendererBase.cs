// Stand-in for AiUnity.NLog.Core.LayoutRenderers.Wrappers.WrapperLayoutRendererBase (AiUnity NLog asset): a renderer that
// renders its inner layout, as in ${name:${inner}}, and transforms the text.
using System.Text;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.Layouts;

namespace AiUnity.NLog.Core.LayoutRenderers.Wrappers
{
    public abstract class WrapperLayoutRendererBase : LayoutRenderer
    {
        [DefaultParameter]
        public Layout Inner { get; set; }

        protected internal override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            builder.Append(Transform(RenderInner(logEvent)));
        }

        protected internal virtual string RenderInner(LogEventInfo logEvent)
        {
            return Inner == null ? string.Empty : Inner.Render(logEvent);
        }

        protected internal abstract string Transform(string text);
    }
}
