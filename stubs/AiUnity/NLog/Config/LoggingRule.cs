// Stand-in for AiUnity.NLog.Core.Config.LoggingRule (AiUnity NLog asset): an NLog LoggingRule sending the chosen levels to a target.
using System;
using System.Text.RegularExpressions;
using AiUnity.Common.Log;
using AiUnity.NLog.Core.Targets;
using AiUnity.NLog.Unity;
using NLogConfig = NLog.Config;
using NLogFilters = NLog.Filters;

namespace AiUnity.NLog.Core.Config
{
    public class LoggingRule
    {
        private readonly Regex namespaceRegex;

        // The second pattern is matched against the logger name as well ("*" matches all).
        public LoggingRule(string loggerNamePattern, string namespacePattern, LogLevels levels, Target target)
        {
            NLogRule = new NLogConfig.LoggingRule(loggerNamePattern, target.Adapter);
            foreach (LogLevels level in Enum.GetValues(typeof(LogLevels)))
            {
                if (level != LogLevels.Everything && levels.HasFlag(level))
                {
                    NLogRule.EnableLoggingForLevel(LogEventInfo.ToNLogLevel(level));
                }
            }
            if (!string.IsNullOrEmpty(namespacePattern) && namespacePattern != "*")
            {
                namespaceRegex = new Regex("^" + Regex.Escape(namespacePattern).Replace("\\*", ".*").Replace("\\?", ".") + "$");
            }
            NLogRule.Filters.Add(new NLogFilters.WhenMethodFilter(Check));
        }

        internal LoggingRule(NLogConfig.LoggingRule nlogRule)
        {
            NLogRule = nlogRule;
        }

        internal NLogConfig.LoggingRule NLogRule { get; }

        // Names of the platforms the rule applies on, comma separated; empty or "Everything" means all.
        public string TargetPlatforms { get; set; }

        private NLogFilters.FilterResult Check(global::NLog.LogEventInfo logEvent)
        {
            bool matches = (namespaceRegex == null || namespaceRegex.IsMatch(logEvent.LoggerName ?? string.Empty))
                && NLogPlatform.Matches(TargetPlatforms);
            return matches ? NLogFilters.FilterResult.Log : NLogFilters.FilterResult.Ignore;
        }
    }
}
