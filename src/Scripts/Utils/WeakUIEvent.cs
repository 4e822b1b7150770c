using System;
using Caliburn.Micro;

namespace PeldaRia.Utils
{
  /// <summary>
  /// <see cref="WeakEvent{TDelegate}"/> whose handlers are called on the UI thread.
  /// </summary>
  public class WeakUIEvent<TDelegate> : WeakEvent<TDelegate> where TDelegate : Delegate
  {
    public static WeakUIEvent<TDelegate> operator +(WeakUIEvent<TDelegate> e, TDelegate handler)
    {
      e = e ?? new WeakUIEvent<TDelegate>();
      e.AddHandler(handler);
      return e;
    }

    public static WeakUIEvent<TDelegate> operator -(WeakUIEvent<TDelegate> e, TDelegate handler)
    {
      e?.RemoveHandler(handler);
      return e;
    }

    /// <summary>
    /// Queues the call of the live handlers for the UI thread.
    /// </summary>
    public override void Call(params object[] args)
    {
      Execute.BeginOnUIThread(() => CallEvent(args));
    }
  }
}
