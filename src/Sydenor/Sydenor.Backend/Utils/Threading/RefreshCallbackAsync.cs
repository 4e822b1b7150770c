/*
 * Merges overlapping refresh requests so that the callback runs in one loop at a time. A request
 * arriving while that loop runs causes one more pass instead of a parallel call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Utils.Threading
{
    public class RefreshCallbackAsync
    {
        private readonly Func<Task> callback;
        private AtomicBool called;

        private SemaphoreSlim semaphore = new SemaphoreSlim(1);

        public RefreshCallbackAsync(Func<Task> callback)
        {
            this.callback = callback;
        }

        public async Task Invoke()
        {
            // Clearing the flag before trying the semaphore lets a loop that is already running
            // see this request and run the callback once more.
            called.Value = false;
            
            if (!await semaphore.WaitAsync(0)) return;
            try
            {
                while (!called.GetAndSet(true))
                {
                    await callback.Invoke();
                }
            }
            finally
            {
                semaphore.Release();
            }
        }

        public static implicit operator Func<Task>(RefreshCallbackAsync c) => c.Invoke;
    }
}
