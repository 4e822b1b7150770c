/*
 * Runs a structured workout. Each update maps the elapsed workout time to the current interval,
 * gives the rider that interval's target scaled by the effort multiplicator, and raises
 * TrainingCompleted once when the workout duration is reached. Workout time is training time plus
 * skipped seconds, clamped to the workout length. Trainer resistance is set as a slope or as a
 * power in watts, depending on the workout type. Power targets pass through a ramp-up controller
 * while the rider's power is low.
 */
using System;
using PeldaRia.Maths;
using AiUnity.NLog.Core;
using AiUnity.Common.Extensions;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Training.Workout;
using Sydenor.Backend.Workout;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Device;
using Sydenor.Backend.Training.Riders;
using PeldaRia.Trajectories;

namespace Sydenor.Backend.Training
{
	public class WorkoutTraining: BaseTraining<WorkoutRider, IRouteRider>
	{
		/// <summary>
		/// SetEffortMultiplicator clamps every value into the range 0.5 to 1.5.
		/// </summary>
		public const double MinEffortMultiplicator = 0.5;
		public const double MaxEffortMultiplicator = 1.5;
		private const double PauseTargetSlope = 0.005;
		private const int PauseTargetWatts = 100;
		public double EffortMultiplicator { get; private set; } = 1d;

		public event EventHandler TrainingCompleted
		{
			add => trainingCompleted += value;
			remove => trainingCompleted -= value;
		}
		
		public Func<WorkoutIntervalData, float> TargetValueFunc { get; }

		public WorkoutData Workout => MainRider.Workout;

		public Trajectory Route => MainRider.Route;

		public double WorkoutTime => GetWorkoutTime(Time);
		
		/// <summary>
		/// Index refreshed by UpdateCurrentInterval, so this reflects the last Update or Skip call.
		/// </summary>
		public WorkoutIntervalData CurrentInterval => Workout.Intervals[currentIntervalIndex];

		private double TargetValue => TargetValueFunc(CurrentInterval);

		private bool IsCompleted => WorkoutTime >= Workout.Duration;


		private PeldaRia.Utils.WeakEvent<EventHandler> trainingCompleted;
		/// <summary>
		/// Ensures TrainingCompleted is raised once rather than on every update after completion;
		/// it is never reset.
		/// </summary>
		private bool trainingCompletedInvoked;
		private int currentIntervalIndex;
		/// <summary>
		/// Seconds added by Skip; it accumulates, so two skips of 60 s move workout time ahead by
		/// 120 s.
		/// </summary>
		private double skippedTime;

		private readonly WorkoutTargetPowerController targetPowerController;
		
		public WorkoutTraining(WorkoutRider rider, Func<WorkoutIntervalData, float> valueFunc): base(rider)
		{
			AllowActivityImport = false;
			TargetValueFunc = valueFunc;

			currentIntervalIndex = 0;

			// Ramp-up starts when instant power is at or below 0 W, begins at 50 W and reaches the
			// full target over 10 s; targets below 50 W are passed through unchanged.
			targetPowerController = new WorkoutTargetPowerController(Clock.ClockInstance, 0, 50, 10);
		}

		public void GetTimes(out double time, out double workoutTime)
		{
			time = Time;
			workoutTime = GetWorkoutTime(time);
		}

        public void Skip(double skipDuration)
        {
	        skippedTime += skipDuration;
			
	        // Refreshes the interval and rider targets immediately instead of waiting for the next
	        // Update.
	        UpdateCurrentInterval();
        }

		public bool SetEffortMultiplicator(double value)
		{
			// E.g. 1.8 becomes 1.5; returns false when the clamped value equals the current one.
			// The rider's target picks up the new value only at the next interval refresh.
			value = VTMath.Clamp(value, MinEffortMultiplicator, MaxEffortMultiplicator);

			if (value != EffortMultiplicator)
			{
				EffortMultiplicator = value;
				return true;
			}

			return false;
		}

		public override void Update()
		{
			// Targets are refreshed before base.Update, so anything it reads from the rider
			// reflects the current interval.
			UpdateCurrentInterval();
			
			base.Update();
			
			if (IsCompleted && !trainingCompletedInvoked)
			{
				SafeInvoke(trainingCompleted);
				trainingCompletedInvoked = true;
			}
		}
		
		public override ActivityData CreateActivity()
		{
			var activity = base.CreateActivity();
			if (activity == null)
			{
				return null;
			}

			activity.Name = Workout.Name;
			activity.TrainingType = Workout.IsFtpTest() ? ActivityTrainingType.FTPTest : ActivityTrainingType.Workout;
			activity.Race = false;
			activity.Distance = MainRider.WorkoutDistance;

			return activity;
		}

		protected override bool UpdateResistanceCycling(ResistanceController controller)
		{
			// get the most actual power value
			double? currentPower = null;
			double targetPower = 0.0;
			// Power is read only when the device set reports a valid current value; otherwise it
			// stays null, and SafeTargetPower returns the target without ramping.
			if (deviceSetManager.DeviceSet.CurrentValue(SydenorAttribute.Power)?.IsValid() ?? false)
			{
				currentPower = deviceSetManager.DeviceSet.CurrentValue(SydenorAttribute.Power).Value;
			}

			switch (Workout.Type)
			{
				case WorkoutType.Slope:
                    // Slope workouts return here and never reach the power ramp-up.
                    var targetSlope = IsRunning ? MainRider.TargetValue : PauseTargetSlope;
					return controller.SetTargetSlope(MainRider.PhysicalModel, targetSlope);
				case WorkoutType.Power:
					targetPower = MainRider.TargetValue;
					break;
				case WorkoutType.PowerWeight: // target power in watts = values in watts per kg * rider weight
                    // E.g. 3 W/kg for a 70 kg rider gives 210 W.
                    targetPower = MainRider.TargetValue * MainRider.Weight;
					break;
				case WorkoutType.FTP: // target power in watts = percent value applied to rider FTP
                    // E.g. a value of 75 with an FTP of 200 gives 150 W; workout types not listed
                    // leave the target at 0.
                    targetPower = 0.01 * MainRider.TargetValue * MainRider.Ftp;
					break;
			}

			// While paused, every power-based workout holds a fixed 100 W.
			if (!IsRunning)
			{
				return controller.SetTargetPower(PauseTargetWatts);
			}

			return controller.SetTargetPower(targetPowerController.SafeTargetPower(targetPower, currentPower));
		}

        private void UpdateCurrentInterval()
        {
	        currentIntervalIndex = Workout.GetIntervalIndex(WorkoutTime);
	        // TargetValueOrig keeps the unscaled value, while TargetValue is scaled, e.g. 200 W at
	        // multiplicator 1.1 becomes 220 W.
	        MainRider.TargetValueOrig = TargetValue;
	        MainRider.TargetValue = TargetValue * EffortMultiplicator;
	        MainRider.WorkoutTime = WorkoutTime;
        }

		private double GetWorkoutTime(double trainingTime)
		{
			// E.g. a 3600 s workout with 3500 s of training time and 200 s skipped gives 3600,
			// which makes IsCompleted true.
			return VTMath.Clamp(trainingTime + skippedTime, 0, Workout.Duration);
		}

		private void SafeInvoke(PeldaRia.Utils.WeakEvent<EventHandler> callback)
		{
			ExceptionUtils.SafeInvoke(callback, new object[] { this, EventArgs.Empty }, null);
		}
	}
}
