// Stand-in for the data side of Backtrace's Unity SDK: the report (Backtrace.Unity.Model), the report filter and
// deduplication kinds (Types), the JSON object a report is written as (Json) and the per-minute report limit (Services).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Backtrace.Unity.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backtrace.Unity.Types
{
    [Flags]
    public enum DeduplicationStrategy { None = 0, Default = 1, Classifier = 2, Message = 4 }

    public enum ReportFilterType { None = 0, Message = 1, Exception = 2, UnhandledException = 4, Hang = 8, Error = 16 }
}

namespace Backtrace.Unity.Model
{
    public class BacktraceReport
    {
        public Guid Uuid { get; } = Guid.NewGuid();
        public long Timestamp { get; } = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        public string Message { get; }
        public Exception Exception { get; }
        public bool ExceptionTypeReport => Exception != null || unhandledClassifier != null;
        public Dictionary<string, string> Attributes { get; }
        public List<string> AttachmentPaths { get; }
        public string Classifier => Exception?.GetType().Name ?? unhandledClassifier ?? string.Empty;
        public string StackTrace => Exception?.StackTrace ?? unhandledStackTrace ?? string.Empty;

        internal ReportFilterType FilterType => unhandledClassifier != null ? ReportFilterType.UnhandledException
            : Exception != null ? ReportFilterType.Exception : ReportFilterType.Message;

        readonly string unhandledClassifier;
        readonly string unhandledStackTrace;

        public BacktraceReport(string message, Dictionary<string, string> attributes = null, List<string> attachmentPaths = null)
        {
            Message = message ?? string.Empty;
            Attributes = attributes ?? new Dictionary<string, string>();
            AttachmentPaths = attachmentPaths ?? new List<string>();
        }

        public BacktraceReport(Exception exception, Dictionary<string, string> attributes = null, List<string> attachmentPaths = null)
            : this(exception?.Message, attributes, attachmentPaths)
        {
            Exception = exception;
        }

        // An exception Unity logged but nobody caught: known by its log text and stack trace only.
        internal BacktraceReport(string condition, string stackTrace, string classifier) : this(condition)
        {
            unhandledClassifier = string.IsNullOrEmpty(classifier) ? "error" : classifier;
            unhandledStackTrace = stackTrace;
        }
    }
}

namespace Backtrace.Unity.Json
{
    // A JSON object built field by field; values may be strings, numbers, bools, string lists or dictionaries,
    // or other BacktraceJObjects.
    public class BacktraceJObject
    {
        readonly JObject fields = new JObject();

        public void Add(string key, object value) => fields[key] = ToToken(value);

        static JToken ToToken(object value)
        {
            switch (value)
            {
                case null: return JValue.CreateNull();
                case BacktraceJObject o: return o.fields.DeepClone();
                case IDictionary<string, string> d: return new JObject(d.Select(p => new JProperty(p.Key, p.Value)));
                case string s: return new JValue(s);
                case IEnumerable e: return new JArray(e.Cast<object>().Select(ToToken));
                default: return JToken.FromObject(value);
            }
        }

        public string ToJson() => fields.ToString(Formatting.Indented);
    }
}

namespace Backtrace.Unity.Services
{
    // Allows at most ReportPerMin reports in any minute (0: no limit).
    public class ReportLimitWatcher
    {
        readonly Queue<long> sent = new Queue<long>();
        readonly uint reportPerMin;

        public ReportLimitWatcher(uint reportPerMin) { this.reportPerMin = reportPerMin; }

        public bool WatchReport(long timestampSeconds)
        {
            if (reportPerMin == 0) return true;
            while (sent.Count > 0 && sent.Peek() <= timestampSeconds - 60) sent.Dequeue();
            if (sent.Count >= reportPerMin) return false;
            sent.Enqueue(timestampSeconds);
            return true;
        }
    }
}
