/*
 * Runs every registered refreshable on the UI thread about every 2 seconds, starting immediately
 * on Start. A ManualResetEventSlim works as a busy flag: a timer tick that finds the previous run
 * still in progress is skipped, not queued, so runs never overlap. Dispose stops the timer, and
 * Start after Dispose does nothing.
 */
using System;
using System.Threading;
using JetBrains.Annotations;
using Caliburn.Micro;
using Sydenor.Backend.Utils.Threading;

namespace Sydenor.Backend.Refreshing
{
    [UsedImplicitly]
    public class RefreshManager : IDisposable
    {
        private static readonly TimeSpan Period = TimeSpan.FromSeconds(2);

        private readonly Timer timer;

        private bool isDisposed;
        
        private readonly Refreshables refreshables = new Refreshables(null);
        private readonly ManualResetEventSlim mre = new ManualResetEventSlim(true);

        public RefreshManager()
        {
            timer = new Timer((TimerCallback) new TimerCallbackMonitor(TimerTick));
        }

        public void Start()
        {
            if (isDisposed)
            {
                return;
            }

            timer.Change(TimeSpan.Zero, Period);
        }

        public void Register(IRefreshable obj)
        {
            refreshables.Register(obj);
        }

        private void TimerTick(object state)
        {
            // Wait(0) checks the signal without blocking; an unsignaled event means the last run
            // has not finished yet.
            if (!mre.Wait(0))
            {
                return;
            }

            // Cleared before queuing the UI work, and set again in finally, so even a failed run
            // lets later ticks proceed.
            mre.Reset();

            Execute.BeginOnUIThread(async () =>
            {
                try
                {
                    await refreshables.Run();
                }
                finally
                {
                    mre.Set();
                }
            });
        }

        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }

            timer.Dispose();
            mre.Dispose();

            isDisposed = true;
        }
    }
}
