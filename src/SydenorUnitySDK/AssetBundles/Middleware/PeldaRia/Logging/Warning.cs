/*
 * Wraps a log event as an exception whose message is the formatted log text. Its stack trace is
 * the logged exception's, or the rendered call site with file name when that is empty.
 */
using System;
using AiUnity.NLog.Core;
using AiUnity.NLog.Core.LayoutRenderers;

namespace PeldaRia.Logging
{
	internal class Warning : Exception
	{
		private static readonly CallSiteLayoutRenderer renderer = new CallSiteLayoutRenderer {FileName = true};
		private readonly string stack;

		public Warning(LogEventInfo logEvent) : base(logEvent.FormattedMessage)
		{
			stack = !String.IsNullOrEmpty(logEvent.Exception?.StackTrace)
			   ? logEvent.Exception.StackTrace
			   : renderer.Render(logEvent);
		}

		public override string StackTrace => stack;
	}
}
