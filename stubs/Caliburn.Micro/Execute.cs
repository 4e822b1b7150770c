// Stand-in for Caliburn.Micro's Execute: runs actions on the UI thread through a marshaller the bootstrapper installs
// (e.g. posting onto the Unity main-thread frame loop); with no marshaller installed, actions run inline.
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    public static class Execute
    {
        private static Action<Action> marshaller;
        private static int uiThreadId;

        // Installs the UI-thread marshaller (an action that queues the given action for the UI thread).
        // Call it on the UI thread: that thread is remembered so work issued from it runs inline.
        public static void SetUIThreadMarshaller(Action<Action> uiThreadMarshaller)
        {
            uiThreadId = Thread.CurrentThread.ManagedThreadId;
            marshaller = uiThreadMarshaller;
        }

        public static void ResetWithoutDispatcher()
        {
            marshaller = null;
            uiThreadId = 0;
        }

        // Runs the action on the UI thread and waits for it; inline when already there or when no marshaller is set.
        public static void OnUIThread(this Action action)
        {
            var current = marshaller;
            if (current == null || Thread.CurrentThread.ManagedThreadId == uiThreadId)
            {
                action();
                return;
            }
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim(false))
            {
                current(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            error?.Throw();
        }

        // Queues the action for the UI thread without waiting; inline when no marshaller is set.
        public static void BeginOnUIThread(this Action action)
        {
            var current = marshaller;
            if (current == null)
                action();
            else
                current(action);
        }

        public static Task OnUIThreadAsync(this Action action)
        {
            var current = marshaller;
            if (current == null || Thread.CurrentThread.ManagedThreadId == uiThreadId)
            {
                action();
                return Task.CompletedTask;
            }
            var completion = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            current(() =>
            {
                try
                {
                    action();
                    completion.SetResult(null);
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            });
            return completion.Task;
        }
    }
}
