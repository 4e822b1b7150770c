// Stand-in for the configuration attributes and stack-trace contract of AiUnity.NLog.Core.Config (AiUnity NLog asset).
using System;

namespace AiUnity.NLog.Core.Config
{
    // Marks the property that takes an unnamed layout-renderer parameter, as in ${name:value}.
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DefaultParameterAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RequiredParameterAttribute : Attribute
    {
    }

    // Marks a layout renderer whose output does not depend on the logging thread.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ThreadAgnosticAttribute : Attribute
    {
    }

    public enum StackTraceUsage
    {
        None,
        WithoutSource,
        WithSource
    }

    // A target that needs the caller's stack trace on every event.
    public interface IUsesStackTrace
    {
        StackTraceUsage StackTraceUsage { get; }
    }
}
