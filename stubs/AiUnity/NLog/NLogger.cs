// Stand-in for AiUnity.NLog.Core.NLogger (AiUnity NLog asset): a named logger that hands every call on to an NLog.Logger.
using System;
using AiUnity.Common.Log;

namespace AiUnity.NLog.Core
{
    public class NLogger
    {
        private readonly global::NLog.Logger logger;

        internal NLogger(global::NLog.Logger logger)
        {
            this.logger = logger;
        }

        public string Name => logger.Name;

        public bool IsTraceEnabled => logger.IsTraceEnabled;
        public bool IsDebugEnabled => logger.IsDebugEnabled;
        public bool IsInfoEnabled => logger.IsInfoEnabled;
        public bool IsWarnEnabled => logger.IsWarnEnabled;
        public bool IsErrorEnabled => logger.IsErrorEnabled;
        public bool IsFatalEnabled => logger.IsFatalEnabled;

        public void Trace(string message, params object[] args) => Write(LogLevels.Trace, null, message, args);
        public void Trace(Exception exception, string message, params object[] args) => Write(LogLevels.Trace, exception, message, args);
        public void Debug(string message, params object[] args) => Write(LogLevels.Debug, null, message, args);
        public void Debug(Exception exception, string message, params object[] args) => Write(LogLevels.Debug, exception, message, args);
        public void Info(string message, params object[] args) => Write(LogLevels.Info, null, message, args);
        public void Info(Exception exception, string message, params object[] args) => Write(LogLevels.Info, exception, message, args);
        public void Warn(string message, params object[] args) => Write(LogLevels.Warn, null, message, args);
        public void Warn(Exception exception, string message, params object[] args) => Write(LogLevels.Warn, exception, message, args);
        public void Error(string message, params object[] args) => Write(LogLevels.Error, null, message, args);
        public void Error(Exception exception, string message, params object[] args) => Write(LogLevels.Error, exception, message, args);
        public void Fatal(string message, params object[] args) => Write(LogLevels.Fatal, null, message, args);
        public void Fatal(Exception exception, string message, params object[] args) => Write(LogLevels.Fatal, exception, message, args);
        public void Assert(string message, params object[] args) => Write(LogLevels.Assert, null, message, args);
        public void Assert(Exception exception, string message, params object[] args) => Write(LogLevels.Assert, exception, message, args);

        private void Write(LogLevels level, Exception exception, string message, object[] args)
        {
            if (logger.IsEnabled(LogEventInfo.ToNLogLevel(level)))
            {
                // The wrapper type lets NLog find the caller's frame for ${callsite} and stack traces.
                logger.Log(typeof(NLogger), LogEventInfo.Create(level, logger.Name, exception, message, args));
            }
        }
    }
}
