using System.Threading;
using Caliburn.Micro;

namespace Sydenor.Backend.Utils.Threading
{
    /// <summary>
    /// Same as <see cref="TimerCallbackMonitor"/> but invokes callback on UI thread.
    /// </summary>
    public class UITimerCallbackMonitor : TimerCallbackMonitor
    {
        public UITimerCallbackMonitor(TimerCallback callback) : base(callback) { }

        protected override void InvokeCallbackInternal(object state)
        {
            // The callback runs through Caliburn's UI dispatcher, so it may touch UI objects.
            Execute.OnUIThread(() => Callback.Invoke(state));
        }
    }
}
