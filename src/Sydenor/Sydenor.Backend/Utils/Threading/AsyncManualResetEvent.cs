/*
 * Awaitable manual-reset event built on a TaskCompletionSource: waiters get its Task, Set
 * completes it, and resetting swaps in a fresh source. Every member takes the same lock, so Set,
 * Reset and the check-and-reset step never interleave.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Utils.Threading
{
    public class AsyncManualResetEvent
    {
        private readonly object _mutex;
        private TaskCompletionSource<object> _tcs;

        public AsyncManualResetEvent(bool set)
        {
            _mutex = new object();
            _tcs = new TaskCompletionSource<object>();

            if (set)
            {
                _tcs.TrySetResult(null);
            }
        }

        public AsyncManualResetEvent() : this(false) { }

        public bool IsSet
        {
            get
            {
                lock (_mutex)
                {
                    return _tcs.Task.IsCompleted;
                }
            }
        }

        public Task WaitAsync()
        {
            lock (_mutex)
            {
                return _tcs.Task;
            }
        }

        public void Set()
        {
            lock (_mutex)
            {
                _tcs.TrySetResult(null);
            }
        }

        public void Reset()
        {
            lock (_mutex)
            {
                // The source is replaced only when already completed, so a waiter never holds a
                // task that a later Set would skip.
                if (_tcs.Task.IsCompleted)
                {
                    _tcs = new TaskCompletionSource<object>();
                }
            }
        }

        /// <summary>
        /// Checks whether this event is set and resets the value.
        /// </summary>
        public bool CheckAndReset()
        {
            lock (_mutex)
            {
                var task = _tcs.Task;
                if (!task.IsCompleted) return false;
                // Under the lock a set event is consumed exactly once: the first caller gets true,
                // and later callers get false until the next Set.
                _tcs = new TaskCompletionSource<object>();
                return true;
            }
        }
    }
}
