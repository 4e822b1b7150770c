using System;
using System.Threading;

namespace Sydenor.Backend.Utils.Threading
{
    /// <summary>
    /// If you use same TimerCallback instance to create many timers. You can use monitor to prevent multiple callback execution simultaniously.
    /// </summary>
    public class TimerCallbackMonitor
    {
        protected TimerCallback Callback { get; }
        
        /// <summary>
        /// Creates a new instance of <see cref="TimerCallbackMonitor"/>.
        /// </summary>
        /// <param name="callback">Callback to invoke.</param>
        public TimerCallbackMonitor(TimerCallback callback)
        {
            Callback = callback ?? throw new ArgumentNullException(nameof(callback), "Callback can not be null");
        }

        public void Invoke(object state)
        {
            // A call that arrives while another is still running is dropped, not queued. Monitor
            // is reentrant, so a nested call on the same thread still runs.
            if (!Monitor.TryEnter(this))
            {
                return;
            }

            try
            {
                InvokeCallbackInternal(state);
            }
            finally
            {
                // Released in finally so a throwing callback does not block every later tick.
                Monitor.Exit(this);
            }
        }

        protected virtual void InvokeCallbackInternal(object state)
        {
            Callback.Invoke(state);
        }

        /// <summary>
        /// Each conversion makes a new delegate to this same instance, so all timers built from it
        /// share one lock.
        /// </summary>
        public static implicit operator TimerCallback(TimerCallbackMonitor m) => m.Invoke;
    }
}
