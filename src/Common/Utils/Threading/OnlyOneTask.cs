/*
 * Shares one pending task among callers: GetOrInvokeAsync runs taskFunc only when no task is
 * pending and returns the same task until it completes, after which the next call starts a new
 * one.
 */
using System;
using System.Threading.Tasks;

namespace Sydenor.Utils.Threading
{
    public class OnlyOneTask<T>
    {
        private readonly Func<Task<T>> taskFunc;
        private Task<T> task;
        private readonly object taskLock = new object();

        public OnlyOneTask(Func<Task<T>> taskFunc)
        {
            this.taskFunc = taskFunc ?? throw new ArgumentNullException(nameof(taskFunc));
        }

        public Task<T> GetOrInvokeAsync()
        {
            lock (taskLock)
            {
                if (task != null)
                {
                    return task;
                }

                task = taskFunc();
                // The continuation also runs on faults and cancellation and clears the field under
                // the same lock, so a failed result is not reused.
                task.ContinueWith(TaskFinished);
                return task;
            }
        }

        private void TaskFinished(Task<T> t)
        {
            lock (taskLock)
            {
                task = null;
            }
        }
    }
}
