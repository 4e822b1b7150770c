/*
 * An NLog target that renders each log event with its layout and sends it to the Unity console,
 * choosing the Debug call by level. Events that are not Info, Debug, Trace or Warn, and are not
 * the TaskScheduler unhandled-exception case, are also sent to Backtrace. Assert events can then
 * pause the editor and throw, depending on the NLogManager setting.
 */
using AiUnity.Common.Extensions;
using AiUnity.Common.Log;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using AiUnity.NLog.Core.Common;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.Internal;
using AiUnity.NLog.Core.Layouts;
using AiUnity.NLog.Core.Targets;
using Backtrace.Unity;
using System;

namespace Sydenor.Backend.Logging
{
    // NOTE: AiUnity.NLog plugin does not work for redirecting Debug.Log* API calls
    // in release builds, because the API method contains #if UNITY_EDITOR, DEVELOPMENT_BUILD condition.
    // Use own target for sending logs to Backtrace
    [Target("Backtrace")]
    public class BacktraceTarget : TargetWithLayout, IUsesStackTrace
    {
        /// <summary>
        /// When true, Write returns before rendering, so the event reaches neither the Unity
        /// console nor Backtrace.
        /// </summary>
        public bool Disabled { get; set; }

        /// <summary>
        /// A null client is rejected at once, so Write never has to check it; the layout starts as
        /// the default: upper-case level, logger name, message, then the exception text on a new
        /// line when there is one.
        /// </summary>
        public BacktraceTarget(BacktraceClient client)
        {
            if (client == null)
            {
                throw new ArgumentNullException();
            }

            this.backtraceClient = client;

            Layout = LayoutDefault;
        }

        new private const string LayoutDefault = "${level:uppercase=true} ${logger} - ${message}${onexception:${newline}}${exception:toString}";

        protected override void Write(LogEventInfo logEvent)
        {
            if (Disabled)
            {
                return;
            }

            // The checks below run in order and the first match wins, so an event whose level is
            // Info, Debug or Trace never reaches the Backtrace branch.
            var message = Layout.Render(logEvent);

            if (logEvent.Level.Has(LogLevels.Info) || logEvent.Level.Has(LogLevels.Debug) || logEvent.Level.Has(LogLevels.Trace))
            {
                UnityEngine.Debug.Log(message);
            }
            else if (logEvent.Level.Has(LogLevels.Warn))
            {
                UnityEngine.Debug.LogWarning(message);
            }
            else if (logEvent.Exception != null && logEvent.Message.StartsWith("TaskScheduler UnhandledException"))
            {
                UnityEngine.Debug.LogException(logEvent.Exception);
            }
            else
            {
                UnityEngine.Debug.LogWarning(message);

                // With no exception the rendered message is sent; otherwise the exception object
                // is sent instead of the rendered text.
                if (logEvent.Exception == null)
                {
                    backtraceClient.Send(message, null, null);
                }
                else
                {
                    backtraceClient.Send(logEvent.Exception);
                }
            }

            // This runs after the routing above, so an Assert event is logged and sent before the
            // editor is paused and the AssertException is thrown.
            if (logEvent.Level.Has(LogLevels.Assert) && Singleton<NLogManager>.Instance.AssertException)
            {
                UnityEngine.Debug.Break();
                throw new AssertException(message, logEvent.Exception);
            }
        }

        private readonly BacktraceClient backtraceClient;

        /// <summary>
        /// Asks NLog to capture stack traces with source information for events passed to this
        /// target.
        /// </summary>
        public StackTraceUsage StackTraceUsage
        {
            get
            {
                return StackTraceUsage.WithSource;
            }
        }
    }
}
