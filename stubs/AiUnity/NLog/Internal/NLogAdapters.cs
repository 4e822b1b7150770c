// Part of the AiUnity NLog stand-in: the NLog targets and layout renderers through which NLog drives the AiUnity
// Target and LayoutRenderer classes. NLogAdapterRegistry derives one adapter type per AiUnity class.
using System.ComponentModel;
using System.Text;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.LayoutRenderers;
using AiUnity.NLog.Core.Targets;

namespace AiUnity.NLog.Core.Internal
{
    internal interface IAiUnityAdapter
    {
        object Item { get; }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class NLogTargetAdapter : global::NLog.Targets.Target, IAiUnityAdapter
    {
        private readonly global::NLog.Layouts.Layout stackTraceLayout;

        // Used by NLog for a <target type="..."> element: the AiUnity target is created along with the adapter.
        protected NLogTargetAdapter() : this(null)
        {
        }

        protected NLogTargetAdapter(Target target)
        {
            AiUnityTarget = target ?? (Target)NLogAdapterRegistry.CreateItem(GetType());
            AiUnityTarget.Adapter = this;
            StackTraceUsage usage = (AiUnityTarget as IUsesStackTrace)?.StackTraceUsage ?? StackTraceUsage.None;
            if (usage != StackTraceUsage.None)
            {
                stackTraceLayout = usage == StackTraceUsage.WithSource ? "${callsite:fileName=true}" : "${callsite}";
            }
        }

        internal Target AiUnityTarget { get; }

        object IAiUnityAdapter.Item => AiUnityTarget;

        // NLog captures stack traces for targets whose layouts need them: this one asks for what IUsesStackTrace wants.
        public global::NLog.Layouts.Layout StackTraceLayout => stackTraceLayout;

        protected override void InitializeTarget()
        {
            base.InitializeTarget();
            AiUnityTarget.InitializeTarget();
        }

        protected override void CloseTarget()
        {
            AiUnityTarget.CloseTarget();
            base.CloseTarget();
        }

        protected override void Write(global::NLog.LogEventInfo logEvent)
        {
            AiUnityTarget.Write(new LogEventInfo(logEvent));
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class NLogLayoutRendererAdapter : global::NLog.LayoutRenderers.LayoutRenderer, IAiUnityAdapter
    {
        // Used by NLog for ${name}: the AiUnity renderer is created along with the adapter.
        protected NLogLayoutRendererAdapter()
        {
            AiUnityRenderer = (LayoutRenderer)NLogAdapterRegistry.CreateItem(GetType());
        }

        internal LayoutRenderer AiUnityRenderer { get; }

        object IAiUnityAdapter.Item => AiUnityRenderer;

        protected override void InitializeLayoutRenderer()
        {
            base.InitializeLayoutRenderer();
            AiUnityRenderer.Initialize(true);
        }

        protected override void Append(StringBuilder builder, global::NLog.LogEventInfo logEvent)
        {
            AiUnityRenderer.Append(builder, new LogEventInfo(logEvent));
        }
    }
}
