// Stand-in for AiUnity.NLog.Core.LogEventInfo (AiUnity NLog asset): a view of the NLog.LogEventInfo being written.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using AiUnity.Common.Log;
using NLogLevel = NLog.LogLevel;

namespace AiUnity.NLog.Core
{
    public class LogEventInfo
    {
        // NLog has no Assert level: assert events go to NLog as Fatal and are remembered here.
        private static readonly ConditionalWeakTable<global::NLog.LogEventInfo, object> asserts = new ConditionalWeakTable<global::NLog.LogEventInfo, object>();

        internal LogEventInfo(global::NLog.LogEventInfo nlogEvent)
        {
            NLogEvent = nlogEvent;
        }

        internal global::NLog.LogEventInfo NLogEvent { get; }

        public LogLevels Level => asserts.TryGetValue(NLogEvent, out _) ? LogLevels.Assert : ToLogLevels(NLogEvent.Level);
        public string LoggerName => NLogEvent.LoggerName;
        public string Message => NLogEvent.Message;
        public string FormattedMessage => NLogEvent.FormattedMessage;
        public Exception Exception => NLogEvent.Exception;
        public DateTime TimeStamp => NLogEvent.TimeStamp;
        public StackTrace StackTrace => NLogEvent.StackTrace;

        internal static global::NLog.LogEventInfo Create(LogLevels level, string loggerName, Exception exception, string message, object[] args)
        {
            var nlogEvent = new global::NLog.LogEventInfo(ToNLogLevel(level), loggerName, null, message, args != null && args.Length > 0 ? args : null, exception);
            if (level == LogLevels.Assert)
            {
                asserts.Add(nlogEvent, null);
            }
            return nlogEvent;
        }

        internal static NLogLevel ToNLogLevel(LogLevels level)
        {
            switch (level)
            {
                case LogLevels.Trace: return NLogLevel.Trace;
                case LogLevels.Debug: return NLogLevel.Debug;
                case LogLevels.Info: return NLogLevel.Info;
                case LogLevels.Warn: return NLogLevel.Warn;
                case LogLevels.Error: return NLogLevel.Error;
                case LogLevels.Fatal: return NLogLevel.Fatal;
                case LogLevels.Assert: return NLogLevel.Fatal;
                default: throw new ArgumentOutOfRangeException(nameof(level), level, "Not a single log level");
            }
        }

        internal static LogLevels ToLogLevels(NLogLevel level)
        {
            return level == NLogLevel.Trace ? LogLevels.Trace
                : level == NLogLevel.Debug ? LogLevels.Debug
                : level == NLogLevel.Info ? LogLevels.Info
                : level == NLogLevel.Warn ? LogLevels.Warn
                : level == NLogLevel.Error ? LogLevels.Error
                : LogLevels.Fatal;
        }
    }
}
