/*
 * Runs a given action at most once per interval, driven by whoever polls RunIfScheduled. The
 * shared base asks a SimpleExpirationChecker whether the integer-second clock has reached the due
 * time, and refuses while a run is in progress. After each run, the next due time is set from the
 * clock at completion, using the action's custom schedule when it returns a non-negative one. A
 * throw or a cancellation parks the policy at int.MaxValue, so it stays idle until ScheduleNextRun
 * is called again. The factory pairs the sync and async variants with one of two clocks.
 */
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Utils {
    public readonly struct ScheduledActionResult {
        public const int InvalidCustomScheduleInterval = -1;

        public bool Succeeded { get; }
        public int CustomSchedule { get; }

        /// <summary>
        /// A custom schedule of -1, or any negative value, makes the policy fall back to its
        /// regular interval, while 0 makes it due again at once.
        /// </summary>
        public ScheduledActionResult(bool result, int customScheduleInSeconds = InvalidCustomScheduleInterval) {
            Succeeded = result;
            CustomSchedule = customScheduleInSeconds;
        }
    }

    public static class ScheduledActionResultFactory {
        public static ScheduledActionResult FailedWithCustomSchedule(int nextRunInSeconds) => new ScheduledActionResult(false, nextRunInSeconds);
        public static ScheduledActionResult SuccessWithCustomSchedule(int nextRunInSeconds) => new ScheduledActionResult(true, nextRunInSeconds);
        public static ScheduledActionResult Successful { get; } = new ScheduledActionResult(true);
        public static ScheduledActionResult Failed { get; } = new ScheduledActionResult(false);
    }

    public abstract class SchedulePolicyBase<TFunc> {
        /// <summary>
        /// Set for the length of a run, so a poll that arrives meanwhile, such as during an awaited
        /// async action, returns false instead of starting a second run.
        /// </summary>
        protected bool ActionInProgress { get; set; }
        private readonly Func<int> clockSource;
        protected readonly TFunc ScheduledFunc;
        private readonly SimpleExpirationChecker expirationChecker;

        protected SchedulePolicyBase(int repeatInterval, Func<int> clockSource, TFunc scheduledFunc) {
            if (repeatInterval <= 0) { throw new ArgumentException("Interval must be positive integer.", nameof(repeatInterval)); }

            this.clockSource = clockSource;
            ScheduledFunc = scheduledFunc;
            // A new checker starts expired, so the first poll runs the action straight away.
            expirationChecker = new SimpleExpirationChecker(repeatInterval);
        }

        protected bool ShouldRun() {
            return !ActionInProgress && expirationChecker.IsExpiredAt(clockSource());
        }

        /// <summary>
        /// The next due time is measured from now: with interval 60 and a run ending at 1000, the
        /// next run is due at 1060, or at 1005 if the action asked for 5.
        /// </summary>
        public void ScheduleNextRun(int customSchedule = ScheduledActionResult.InvalidCustomScheduleInterval) {
            expirationChecker.SetTimestamp(clockSource(), customSchedule);
        }

        /// <summary>
        /// IsExpiredAt can never reach int.MaxValue plus a zero interval, so no further run happens
        /// until ScheduleNextRun resets the due time.
        /// </summary>
        protected void ScheduleNotRun() => expirationChecker.SetTimestamp(int.MaxValue, 0);
    }

    public class SchedulePolicySync : SchedulePolicyBase<Func<ScheduledActionResult>> {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        public SchedulePolicySync(int repeatInterval, Func<int> clockSource, Func<ScheduledActionResult> scheduledFunc) : base(repeatInterval, clockSource, scheduledFunc) { }

        /// <summary>
        /// A false result means either that the action was not due or that it reported failure.
        /// </summary>
        public bool RunIfScheduled() {
            if (!ShouldRun()) {
                return false;
            }

            ActionInProgress = true;
            try {
                var actionResult = ScheduledFunc();
                ScheduleNextRun(actionResult.CustomSchedule);
                ActionInProgress = false;
                return actionResult.Succeeded;
            } catch(Exception exception) {
                log.Error(exception, $"Scheduled function {ScheduledFunc.Method.Name} exception: {exception.Message}");
                ScheduleNotRun();
                ActionInProgress = false;
                // Rethrowing with a bare throw keeps the original stack trace.
                throw;
            }
        }
    }

    public class SchedulePolicyAsync : SchedulePolicyBase<Func<CancellationToken, Task<ScheduledActionResult>>> {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        public SchedulePolicyAsync(int repeatInterval, Func<int> clockSource, Func<CancellationToken, Task<ScheduledActionResult>> scheduledFunc) : base(repeatInterval, clockSource, scheduledFunc) { }

        public async Task<bool> RunIfScheduled(CancellationToken token) {
            if (!ShouldRun()) {
                return false;
            }

            ActionInProgress = true;
            try {
                var actionResult = await ScheduledFunc(token);
                ScheduleNextRun(actionResult.CustomSchedule);
                ActionInProgress = false;
                return actionResult.Succeeded;
            } catch(OperationCanceledException) {
                log.Info($"Scheduled function {ScheduledFunc.Method.Name} was canceled!");
                ScheduleNotRun();
                ActionInProgress = false;
                throw;
            } catch(Exception exception) {
                log.Error(exception, $"Scheduled function {ScheduledFunc.Method.Name} exception: {exception.Message}");
                ScheduleNotRun();
                ActionInProgress = false;
                throw;
            }
        }
    }

    public static class SchedulePolicyFactory {
        /// <summary>
        /// The clock-based variants read seconds from the shared clock, and the DateTime-based
        /// variants divide the UTC tick count of DateTimeUtils.Now by TicksPerSecond and cast the
        /// result to int.
        /// </summary>
        public static SchedulePolicyAsync ClockSchedulePolicyAsync(int repeatInterval, Func<CancellationToken, Task<ScheduledActionResult>> scheduledFunc) => 
            new SchedulePolicyAsync(repeatInterval, () => (int) PeldaRia.Utils.Clocks.Clock.Now.TotalSeconds, scheduledFunc);

        public static SchedulePolicyAsync DateTimeSchedulePolicyAsync(int repeatInterval, Func<CancellationToken, Task<ScheduledActionResult>> scheduledFunc) => 
            new SchedulePolicyAsync(repeatInterval, () => (int) (DateTimeUtils.Now.Ticks / TimeSpan.TicksPerSecond), scheduledFunc);

        public static SchedulePolicySync ClockSchedulePolicySync(int repeatInterval, Func<ScheduledActionResult> scheduledFunc) =>
            new SchedulePolicySync(repeatInterval, () => (int) PeldaRia.Utils.Clocks.Clock.Now.TotalSeconds, scheduledFunc);

        public static SchedulePolicySync DateTimeSchedulePolicySync(int repeatInterval, Func<ScheduledActionResult> scheduledFunc) =>
            new SchedulePolicySync(repeatInterval, () => (int) (DateTimeUtils.Now.Ticks / TimeSpan.TicksPerSecond), scheduledFunc);
    }
}
