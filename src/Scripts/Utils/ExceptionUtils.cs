using System;
using System.Reflection;

using AiUnity.NLog.Core;
using PeldaRia.Logging;

namespace PeldaRia.Utils
{
  public static class ExceptionUtils
  {
    static readonly NLogger log = SydenorLogger.GetLogger();

    /// <summary>
    /// Converts exception to string containing typename and error string.
    /// </summary>
    /// <param name="ex">Exception to convert.</param>
    /// <returns>Exception string without recursive stack trace.</returns>
    public static string StrictToString(this Exception ex) =>
      ex == null ? null : ex.GetType() + ": " + ex.Message;

    /// <summary>
    /// Calls delegate, catching exceptions inside log instead of crashing the app.
    /// Handles both lambdas & instance method delegates (targets), catching TargetInvocationException properly.
    /// </summary>
    /// <param name="d">Delegate to execute.</param>
    /// <param name="args">Arguments to pass into delegate.</param>
    /// <param name="log">Logger to report errors. Will use static ExceptionUtils.log if null.</param>
    public static void SafeInvoke(Delegate d, object[] args, NLogger log = null)
    {
      if (d == null) return;

      if (log == null) log = ExceptionUtils.log;

      try
      {
        // Reflection invocation wraps exceptions thrown by the target in
        // TargetInvocationException.
        d.Method.Invoke(d.Target, args);
      }
      catch (TargetInvocationException tie)
      {
        // The inner exception is logged so the target's real error is reported.
        var ex = tie.InnerException ?? tie;
        log.Error(ex, $"Error processing {d.Target}.{d.Method.Name}: {ex.Message}");
      }
      catch (Exception ex)
      {
        log.Error(ex, $"Error processing {d.Target}.{d.Method.Name}: {ex.Message}");
      }
    }

    /// <summary>
    /// Calls weakevent, catching exceptions inside log instead of crashing the app.
    /// </summary>
    /// <param name="d">WeakEvent to execute.</param>
    /// <param name="args">Arguments to pass into delegate.</param>
    /// <param name="log">Logger to report errors. Will use static ExceptionUtils.log if null.</param>
    public static void SafeInvoke<D>(this WeakEvent<D> d, object[] args, NLogger log = null) where D : Delegate
    {
      if (d == null) return;

      if (log == null) log = ExceptionUtils.log;
      try
      {
        // Exceptions from CallEvent are logged and never rethrown.
        d.CallEvent(args);
      }
      catch (TargetInvocationException tie)
      {
        var ex = tie.InnerException ?? tie;
        log.Error(ex, $"Error processing {typeof(D)}: {ex.Message}");
      }
      catch (Exception ex)
      {
        log.Error(ex, $"Error processing {typeof(D)}: {ex.Message}");
      }
    }
  }
}
