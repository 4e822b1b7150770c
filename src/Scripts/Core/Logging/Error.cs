/*
 * Exception carrying a log event's formatted message, whose StackTrace is the logged exception's
 * trace or, if that is empty, the event's callsite with file name.
 */
using System;
using AiUnity.NLog.Core;
using AiUnity.NLog.Core.LayoutRenderers;

namespace PeldaRia.Logging
{
    public class Error : Exception
    {
        /// <summary>
        /// One static renderer is shared by every instance.
        /// </summary>
        private static readonly CallSiteLayoutRenderer renderer = new CallSiteLayoutRenderer {FileName = true};

        private readonly string stack;

        public Error(LogEventInfo logEvent) : base(logEvent.FormattedMessage)
        {
            stack = !string.IsNullOrEmpty(logEvent.Exception?.StackTrace)
                ? logEvent.Exception.StackTrace
                : renderer.Render(logEvent);
        }

        public override string StackTrace => stack;
    }
}
