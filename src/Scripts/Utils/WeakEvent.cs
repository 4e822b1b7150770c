using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PeldaRia.Utils
{
  /// <summary>
  /// Event whose handlers do not keep their targets alive: a handler whose target was collected is dropped.
  /// Declare a field, add and remove handlers with += and -=, and raise it with <see cref="Call"/>.
  /// </summary>
  public class WeakEvent<TDelegate> where TDelegate : Delegate
  {
    readonly List<Handler> handlers = new List<Handler>();

    public static WeakEvent<TDelegate> operator +(WeakEvent<TDelegate> e, TDelegate handler)
    {
      e = e ?? new WeakEvent<TDelegate>();
      e.AddHandler(handler);
      return e;
    }

    public static WeakEvent<TDelegate> operator -(WeakEvent<TDelegate> e, TDelegate handler)
    {
      e?.RemoveHandler(handler);
      return e;
    }

    protected void AddHandler(TDelegate handler)
    {
      if (handler == null) return;

      lock (handlers)
      {
        foreach (Delegate d in handler.GetInvocationList())
          handlers.Add(new Handler(d));
      }
    }

    protected void RemoveHandler(TDelegate handler)
    {
      if (handler == null) return;

      lock (handlers)
      {
        foreach (Delegate d in handler.GetInvocationList())
        {
          int index = handlers.FindLastIndex(h => h.Matches(d));
          if (index >= 0)
            handlers.RemoveAt(index);
        }
      }
    }

    public void RemoveAllHandlers()
    {
      lock (handlers)
      {
        handlers.Clear();
      }
    }

    /// <summary>
    /// Calls the live handlers with the arguments.
    /// </summary>
    public virtual void Call(params object[] args)
    {
      CallEvent(args);
    }

    /// <summary>
    /// Calls the live handlers with the arguments on the calling thread; an exception of a handler
    /// comes out as <see cref="TargetInvocationException"/>.
    /// </summary>
    public void CallEvent(object[] args)
    {
      List<(object target, MethodInfo method)> live = new List<(object, MethodInfo)>();
      lock (handlers)
      {
        handlers.RemoveAll(h => !h.IsAlive);
        live.AddRange(handlers.Select(h => (h.Target, h.Method)));
      }

      foreach (var (target, method) in live)
      {
        if (target != null || method.IsStatic)
          method.Invoke(target, args);
      }
    }

    sealed class Handler
    {
      readonly WeakReference target;

      public MethodInfo Method { get; }

      public Handler(Delegate d)
      {
        Method = d.Method;
        target = d.Target == null ? null : new WeakReference(d.Target);
      }

      public object Target => target?.Target;

      public bool IsAlive => target == null || target.IsAlive;

      public bool Matches(Delegate d)
      {
        return Method == d.Method && ReferenceEquals(Target, d.Target);
      }
    }
  }
}
