/*
 * Sets up crash and error reporting when constructed: it subscribes to unobserved task exceptions,
 * creates a Backtrace client when a token is configured, routes every NLog logger into it and
 * reports a native crash left from the previous tvOS run. A skip callback checks reports before
 * they are sent, dropping repeats of exceptions thrown in Update methods and any that match the
 * ignore lists. SetUser and SetUserMetadata attach attributes to later reports and do nothing
 * while no client exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AiUnity.Common.Extensions;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.Targets;
using Backtrace.Unity;
using Backtrace.Unity.Model;
using JetBrains.Annotations;
using Sydenor.Backend.Settings;
using PeldaRia;
using PeldaRia.Logging;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.Backend.Logging {
	public class LoggingManager {
		public const string TaskSchedulerUnhandledException = "TaskScheduler UnhandledException";
		/// <summary>
		/// Keys are stack trace plus message, so an exception thrown from an Update method is sent
		/// the first time and skipped on every later occurrence for the life of this instance.
		/// </summary>
		private readonly HashSet<string> reportedUpdateExceptions = new HashSet<string>();
		private NLogger log;

		private readonly HashSet<string> ignoredByStacktrace = new HashSet<string>();

		/// <summary>
		/// Each entry is matched as a substring of the exception's full string form in
		/// BacktraceClientOnSkipReport, so any report whose text contains one of them is skipped.
		/// </summary>
		private readonly HashSet<string> ignoredByMessage = new HashSet<string>() {
			"System.Net.WebException: Error: NameResolutionFailure",
			"System.Net.WebException: Error: ConnectFailure",
			"System.Net.WebException: Error getting response stream",
			"System.Net.WebException: The request was canceled",
			"System.IO.IOException: Unable to read data from the transport connection",
			"The remote server returned an error: (404) Not Found.",
		};

		private BacktraceClient backtraceClient;

		public LoggingManager() {
			Init();
		}

		private bool initialized;

		/// <summary>
		/// The flag turns repeat calls into no-ops, so the event handler is not subscribed twice
		/// and InitializeBacktrace, which throws once a client exists, is not reached again.
		/// </summary>
		private void Init() {
			if (initialized) {
				return;
			}

			initialized = true;

			log = SydenorLogger.GetLogger(typeof(LoggingManager));
			TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

			InitClients();
			HandlePreviousCrashTvOs();
		}

		public void SetUser(string username, string userId) {
			SetUserMetadata("username", username);
			SetUserMetadata("userId", userId);
		}

		public void SetUserMetadata(string key, string value) {
			if (backtraceClient != null) {
				backtraceClient.SetAttributes(new Dictionary<string, string>
					{{key, value}});
			}
		}

		private void InitClients() {
			backtraceClient = InitializeBacktrace();

			// These run even when no client was created, and SetUserMetadata then does nothing.
			SetUserMetadata("deploy", BuildConfig.IsDeploymentBuild ? "YES" : "NO");
			SetUserMetadata("monitoring", BuildConfig.IsMonitoringApp ? "YES" : "NO");
		}

		private BacktraceClient InitializeBacktrace() {
			if (backtraceClient != null) {
				throw new InvalidOperationException("BacktraceClient can be initialized only once");
			}

			string backtraceToken = AppConfig.BacktraceToken;
			// Without a token, null is returned and NLog keeps its existing targets, including the
			// Unity console.
			if (backtraceToken.IsNullOrEmpty()) {
				log.Info("Unable to initialize Backtrace, token missing");
				return null;
			}

			var cfg = ScriptableObject.CreateInstance<BacktraceConfiguration>();
			cfg.ServerUrl = "https://submit.backtrace.io/sydenor/" + backtraceToken + "/json";
			cfg.Sampling = 1;
			cfg.ReportPerMin = 0;
			cfg.HandleUnhandledExceptions = true;
			cfg.CreateDatabase = true;
			cfg.Enabled = true;
			cfg.DatabasePath = AppConfig.DataDir + "/backtrace/";
			cfg.SendUnhandledGameCrashesOnGameStartup = true;
			cfg.DeduplicationStrategy = Backtrace.Unity.Types.DeduplicationStrategy.Default | Backtrace.Unity.Types.DeduplicationStrategy.Classifier | Backtrace.Unity.Types.DeduplicationStrategy.Message;
			cfg.PerformanceStatistics = true;

			BacktraceClient backtrace = BacktraceClient.Initialize(cfg);
			// Backtrace calls this before sending a report; returning true drops it.
			backtrace.SkipReport = BacktraceClientOnSkipReport;

			ReconfigureNlogWithBacktrace(backtrace);

			// Once Backtrace receives every log event, the UnityConsole target is switched off,
			// but only if it is a BackgroundUnityConsoleTarget; otherwise the cast gives null and
			// it stays on.
			var unityConsole = NLogManager.Instance.Configuration.FindTargetByName("UnityConsole") as BackgroundUnityConsoleTarget;
			if (unityConsole != null) {
				unityConsole.Disabled = true;
			}

			return backtrace;
		}

		private bool BacktraceFilterByStackTrace(string stacktrace) {
			return ignoredByStacktrace.Any(stacktrace.Contains);
		}

		private bool BacktraceFilterByMessage(string message) {
			return ignoredByMessage.Any(message.Contains);
		}

		private static void ReconfigureNlogWithBacktrace(BacktraceClient client) {
			var target = new BacktraceTarget(client);
			NLogManager.Instance.Configuration.AddTarget("Backtrace", target);

			// Catch-all rule: every logger name, every level and every platform go to the
			// Backtrace target. InitializeAll and ReconfigExistingLoggers then apply it to loggers
			// created earlier, such as the one held in log.
			var rule = new LoggingRule("*", "*", AiUnity.Common.Log.LogLevels.Everything, target) { TargetPlatforms = "Everything" };
			NLogManager.Instance.Configuration.LoggingRules.Add(rule);

			NLogManager.Instance.Configuration.InitializeAll();
			NLogManager.Instance.ReconfigExistingLoggers();
		}

		private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e) {
			// The event carries an AggregateException, and each inner exception is logged
			// separately.
			foreach (var exception in e.Exception.InnerExceptions) {
				TaskScheduler_UnobservedTaskException(sender, exception);
			}
		}

		private void TaskScheduler_UnobservedTaskException(object sender, Exception ex) {
			// Disposed-stream errors that mention MobileAuthenticatedStream are logged only as
			// warnings; everything else is logged as an error, which the catch-all rule forwards
			// to Backtrace when a client exists.
			if (ex is ObjectDisposedException && ex.Message != null && ex.Message.Contains("MobileAuthenticatedStream")) {
				log.Warn(TaskSchedulerUnhandledException + ": " + ex.StrictToString());
				return;
			}

			log.Error(ex, TaskSchedulerUnhandledException + ": " + ex.StrictToString());
		}

		private void HandlePreviousCrashTvOs() {
			if (!PeldaRia.BuildConfig.IsTvOs) {
				return;
			}

			// A stored native crash report is removed before it is sent, so it is reported only
			// once; its text goes to Backtrace as an attribute.
			CrashReport report = CrashReport.lastReport;
			if (report == null) {
				return;
			}

			CrashReport.RemoveAll();
			log.Error("TVOS native crash occurred");

			if (this.backtraceClient != null) {
				BacktraceReport backtraceReport = new BacktraceReport("TVOS native crash occurred", new Dictionary<string, string>
					{{"error.nativetext", report.text}}, null);
				this.backtraceClient.Send(backtraceReport);
			}
		}

		private bool BacktraceClientOnSkipReport(Backtrace.Unity.Types.ReportFilterType type, Exception e, string msg) {
			try {
				// Without an exception or a stack trace there is nothing to match, so the report
				// is sent.
				if (e == null || e.StackTrace == null) {
					return false;
				}

				// Both spellings are checked because stack trace formats differ in the space
				// before the parentheses.
				if (e.StackTrace.Contains("Update()") || e.StackTrace.Contains("Update ()")) {
					if (reportedUpdateExceptions.Contains(e.StackTrace + e.Message)) {
						return true;
					}

					reportedUpdateExceptions.Add(e.StackTrace + e.Message);
				}

				if (BacktraceFilterByStackTrace(e.StackTrace)) {
					return true;
				}

				if (BacktraceFilterByMessage(e.StrictToString())) {
					return true;
				}
			}
			catch (Exception) {
			}

			// Any exception inside the filter is swallowed and ends here, so the report is still
			// sent.
			return false;
		}
	}
}
