// Stand-in for Backtrace's Unity crash-report client and its configuration. Nothing is sent over the network: each report
// that passes (enabled, not skipped by SkipReport, within ReportPerMin) is kept as a JSON file "<uuid>-json.json" in the
// configuration's DatabasePath (when CreateDatabase is on). With a deduplication strategy, a report like an earlier one
// (same stack trace / classifier / message, as the strategy says) bumps that file's "deduplication" count instead.
// With HandleUnhandledExceptions, exceptions Unity logs on the main thread are reported too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Backtrace.Unity.Json;
using Backtrace.Unity.Model;
using Backtrace.Unity.Services;
using Backtrace.Unity.Types;
using UnityEngine;

namespace Backtrace.Unity
{
    public class BacktraceConfiguration : ScriptableObject
    {
        public string ServerUrl;
        /// <summary>
        /// Never read in this stub, so nothing is sampled; the real client uses this rate to sample
        /// which logged errors it reports.
        /// </summary>
        public double Sampling = 0.01;
        public int ReportPerMin = 50;
        public bool HandleUnhandledExceptions = true;
        public bool CreateDatabase;
        public bool Enabled = true;
        public string DatabasePath;
        /// <summary>
        /// Not read here; the real client uses it to send native crash reports left from an earlier
        /// run when the game starts.
        /// </summary>
        public bool SendUnhandledGameCrashesOnGameStartup = true;
        public DeduplicationStrategy DeduplicationStrategy = DeduplicationStrategy.None;
        /// <summary>
        /// Not read here; the real client gathers performance statistics about its own report
        /// handling when this is on.
        /// </summary>
        public bool PerformanceStatistics;
    }

    public class BacktraceClient : MonoBehaviour
    {
        readonly object sync = new object();
        readonly Dictionary<string, string> clientAttributes = new Dictionary<string, string>();
        readonly Dictionary<string, (string path, BacktraceJObject json, int count)> stored = new Dictionary<string, (string, BacktraceJObject, int)>();
        ReportLimitWatcher limitWatcher = new ReportLimitWatcher(0);
        bool listening;

        public static BacktraceClient Instance { get; private set; }

        public BacktraceConfiguration Configuration { get; private set; }
        public Func<ReportFilterType, Exception, string, bool> SkipReport { get; set; }

        public static BacktraceClient Initialize(BacktraceConfiguration configuration, Dictionary<string, string> attributes = null, string gameObjectName = "BacktraceClient")
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            var go = new GameObject(gameObjectName);
            DontDestroyOnLoad(go);
            var client = go.AddComponent<BacktraceClient>();
            client.Configuration = configuration;
            if (attributes != null) client.SetAttributes(attributes);
            client.Refresh();
            Instance = client;
            return client;
        }

        public void Refresh()
        {
            if (Configuration == null) return;
            limitWatcher = new ReportLimitWatcher((uint)Math.Max(0, Configuration.ReportPerMin));
            if (Configuration.Enabled && Configuration.CreateDatabase && !string.IsNullOrEmpty(Configuration.DatabasePath))
                Directory.CreateDirectory(Configuration.DatabasePath);
            if (Configuration.HandleUnhandledExceptions && !listening)
            {
                Application.logMessageReceived += HandleUnityLog;
                listening = true;
            }
        }

        void OnDestroy()
        {
            if (listening) Application.logMessageReceived -= HandleUnityLog;
            listening = false;
            if (Instance == this) Instance = null;
        }

        public void SetAttributes(Dictionary<string, string> attributes)
        {
            if (attributes == null) return;
            lock (sync)
                foreach (var pair in attributes) clientAttributes[pair.Key] = pair.Value;
        }

        public void Send(string message, List<string> attachmentPaths = null, Dictionary<string, string> attributes = null)
            => Send(new BacktraceReport(message, attributes, attachmentPaths));

        public void Send(Exception exception, List<string> attachmentPaths = null, Dictionary<string, string> attributes = null)
            => Send(new BacktraceReport(exception, attributes, attachmentPaths));

        public void Send(BacktraceReport report)
        {
            if (report == null || Configuration == null || !Configuration.Enabled) return;
            if (SkipReport != null && SkipReport(report.FilterType, report.Exception, report.Message)) return;
            lock (sync)
            {
                if (!limitWatcher.WatchReport(report.Timestamp)) return;
                Store(report);
            }
        }

        void HandleUnityLog(string condition, string stackTrace, LogType type)
        {
            // Only logged exceptions reach Send in this stub, whereas the real client can also
            // report logged errors, subject to Sampling.
            if (type != LogType.Exception) return;
            // Unity's text for an exception starts "Namespace.TypeName: message"; the classifier is the type's name.
            int colon = condition?.IndexOf(':') ?? -1;
            string prefix = colon > 0 ? condition.Substring(0, colon) : null;
            string classifier = prefix != null && !prefix.Contains(' ') ? prefix.Substring(prefix.LastIndexOf('.') + 1) : null;
            Send(new BacktraceReport(condition, stackTrace, classifier));
        }

        void Store(BacktraceReport report)
        {
            if (!Configuration.CreateDatabase || string.IsNullOrEmpty(Configuration.DatabasePath)) return;
            try
            {
                string fingerprint = Fingerprint(report);
                if (fingerprint != null && stored.TryGetValue(fingerprint, out var earlier) && File.Exists(earlier.path))
                {
                    earlier.json.Add("deduplication", earlier.count + 1);
                    File.WriteAllText(earlier.path, earlier.json.ToJson());
                    stored[fingerprint] = (earlier.path, earlier.json, earlier.count + 1);
                    return;
                }
                Directory.CreateDirectory(Configuration.DatabasePath);
                var json = ToJson(report);
                string path = Path.Combine(Configuration.DatabasePath, report.Uuid + "-json.json");
                File.WriteAllText(path, json.ToJson());
                if (fingerprint != null) stored[fingerprint] = (path, json, 1);
            }
            catch (IOException)
            {
                // A crash reporter must not crash: a report that cannot be written is dropped.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        string Fingerprint(BacktraceReport report)
        {
            var strategy = Configuration.DeduplicationStrategy;
            if (strategy == DeduplicationStrategy.None) return null;
            var key = new StringBuilder();
            if (strategy.HasFlag(DeduplicationStrategy.Default)) key.Append(report.StackTrace).Append('\n');
            if (strategy.HasFlag(DeduplicationStrategy.Classifier)) key.Append(report.Classifier).Append('\n');
            if (strategy.HasFlag(DeduplicationStrategy.Message)) key.Append(report.Message).Append('\n');
            using var sha = SHA256.Create();
            return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(key.ToString())));
        }

        BacktraceJObject ToJson(BacktraceReport report)
        {
            var attributes = new Dictionary<string, string>
            {
                ["application"] = Application.productName,
                ["application.version"] = Application.version,
                ["uname.sysname"] = Application.platform.ToString(),
                ["error.message"] = report.Message,
                ["error.type"] = report.FilterType == ReportFilterType.Message ? "Message"
                    : report.FilterType == ReportFilterType.UnhandledException ? "Unhandled exception" : "Exception"
            };
            foreach (var pair in clientAttributes) attributes[pair.Key] = pair.Value;
            foreach (var pair in report.Attributes) attributes[pair.Key] = pair.Value;

            var json = new BacktraceJObject();
            json.Add("uuid", report.Uuid.ToString());
            json.Add("timestamp", report.Timestamp);
            json.Add("lang", "csharp");
            json.Add("agent", "backtrace-unity");
            json.Add("classifiers", report.ExceptionTypeReport ? new[] { report.Classifier } : new string[0]);
            json.Add("attributes", attributes);
            if (report.ExceptionTypeReport)
            {
                var exception = new BacktraceJObject();
                exception.Add("type", report.Classifier);
                exception.Add("message", report.Message);
                exception.Add("stackTrace", report.StackTrace);
                var annotations = new BacktraceJObject();
                annotations.Add("Exception", exception);
                json.Add("annotations", annotations);
            }
            json.Add("attachments", report.AttachmentPaths.Where(File.Exists).ToList());
            json.Add("deduplication", 1);
            return json;
        }
    }
}
