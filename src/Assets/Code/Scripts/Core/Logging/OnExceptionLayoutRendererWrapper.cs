/*
 * Layout renderer "onexception" that outputs its inner layout only when the event carries an
 * exception, and an empty string otherwise.
 */
using AiUnity.NLog.Core;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.LayoutRenderers;
using AiUnity.NLog.Core.LayoutRenderers.Wrappers;

namespace PeldaRia.Logging
{
    [LayoutRenderer("onexception", false)]
    [ThreadAgnostic]
    public sealed class OnExceptionLayoutRendererWrapper : WrapperLayoutRendererBase
    {
        protected override string RenderInner(LogEventInfo logEvent)
        {
            return logEvent.Exception == null ? string.Empty : base.RenderInner(logEvent);
        }

        protected override string Transform(string text)
        {
            // No transformation; the wrapper only decides whether the inner layout is shown.
            return text;
        }
    }
}
