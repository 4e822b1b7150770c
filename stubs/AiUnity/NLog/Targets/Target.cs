// Stand-in for AiUnity.NLog.Core.Targets.Target / TargetWithLayout / TargetAttribute (AiUnity NLog asset). Each target is
// written to through an NLog target adapter (see NLogAdapterRegistry), so NLog rules and configurations reach it.
using System;
using AiUnity.NLog.Core.Internal;
using AiUnity.NLog.Core.Layouts;

namespace AiUnity.NLog.Core.Targets
{
    // Names the target type for the type="..." attribute of a <target> element.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TargetAttribute : Attribute
    {
        public TargetAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public abstract class Target
    {
        private NLogTargetAdapter adapter;

        internal NLogTargetAdapter Adapter
        {
            get => adapter ?? (adapter = NLogAdapterRegistry.CreateAdapter(this));
            set => adapter = value;
        }

        protected internal virtual void InitializeTarget()
        {
        }

        protected internal virtual void CloseTarget()
        {
        }

        protected internal abstract void Write(LogEventInfo logEvent);
    }

    public abstract class TargetWithLayout : Target
    {
        protected const string LayoutDefault = "${longdate}|${level:uppercase=true}|${logger}|${message}";

        public virtual Layout Layout { get; set; } = LayoutDefault;
    }
}
