// Stand-in for AiUnity.NLog.Core.Config.LoggingConfiguration (AiUnity NLog asset): a view of an NLog LoggingConfiguration.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AiUnity.NLog.Core.Targets;
using NLogConfig = NLog.Config;

namespace AiUnity.NLog.Core.Config
{
    public class LoggingConfiguration
    {
        internal LoggingConfiguration(NLogConfig.LoggingConfiguration nlogConfiguration)
        {
            NLogConfiguration = nlogConfiguration;
            LoggingRules = new RuleList(nlogConfiguration);
        }

        internal NLogConfig.LoggingConfiguration NLogConfiguration { get; }

        public IList<LoggingRule> LoggingRules { get; }

        public void AddTarget(string name, Target target)
        {
            NLogConfiguration.AddTarget(name, target.Adapter);
        }

        // Finds the named target, looking through NLog wrapper targets (AsyncWrapper etc.); null for plain NLog targets.
        public Target FindTargetByName(string name)
        {
            global::NLog.Targets.Target target = NLogConfiguration.FindTargetByName(name);
            while (target is global::NLog.Targets.Wrappers.WrapperTargetBase wrapper)
            {
                target = wrapper.WrappedTarget;
            }
            return (target as Internal.NLogTargetAdapter)?.AiUnityTarget;
        }

        // NLog initializes new targets and rules when the active configuration is re-applied to the loggers.
        public void InitializeAll()
        {
            global::NLog.LogFactory factory = NLogConfiguration.LogFactory;
            if (factory != null && factory.Configuration == NLogConfiguration)
            {
                factory.ReconfigExistingLoggers();
            }
        }

        // Keeps the NLog configuration's rule list in step with this list.
        private sealed class RuleList : Collection<LoggingRule>
        {
            private readonly NLogConfig.LoggingConfiguration configuration;

            public RuleList(NLogConfig.LoggingConfiguration configuration)
            {
                this.configuration = configuration;
                foreach (NLogConfig.LoggingRule rule in configuration.LoggingRules)
                {
                    Items.Add(new LoggingRule(rule));
                }
            }

            protected override void InsertItem(int index, LoggingRule item)
            {
                int at = index < Count ? configuration.LoggingRules.IndexOf(this[index].NLogRule) : -1;
                base.InsertItem(index, item);
                if (at < 0)
                {
                    configuration.LoggingRules.Add(item.NLogRule);
                }
                else
                {
                    configuration.LoggingRules.Insert(at, item.NLogRule);
                }
            }

            protected override void SetItem(int index, LoggingRule item)
            {
                int at = configuration.LoggingRules.IndexOf(this[index].NLogRule);
                base.SetItem(index, item);
                if (at < 0)
                {
                    configuration.LoggingRules.Add(item.NLogRule);
                }
                else
                {
                    configuration.LoggingRules[at] = item.NLogRule;
                }
            }

            protected override void RemoveItem(int index)
            {
                configuration.LoggingRules.Remove(this[index].NLogRule);
                base.RemoveItem(index);
            }

            protected override void ClearItems()
            {
                foreach (LoggingRule rule in Items)
                {
                    configuration.LoggingRules.Remove(rule.NLogRule);
                }
                base.ClearItems();
            }
        }
    }
}
