/*
 * Simulates the trainer hardware. From construction, a one-second timer pushes random-walk power,
 * cadence, heart rate and speed readings to DataChangedEvent subscribers. Training and resistance
 * calls only log or do nothing. Each Read call moves its own value by a random step kept within a
 * range, so both timer ticks and direct Read calls advance the walk. The sport type comes from
 * AppConfig.UseTgSimulatorRun. Disposing stops the timer, drops all handlers and turns the state
 * Off.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using AiUnity.NLog.Core;
using JetBrains.Annotations;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.LorvaVo.HwInterface.Simulator
{
	[UsedImplicitly]
	public class TgSimulatorHwInterface : BaseTgHwInterface
	{
		private static readonly NLogger log = SydenorLogger.GetLogger();

		private static bool Debug => log.IsDebugEnabled && AppConfig.DebugTgAdapter;

		private Timer timer;
		private WeakEvent<DataChangedCallback> dataChangedEvent;
		private WeakEvent<OnReadyCallback> onReadyEvent;

		public override event DataChangedCallback DataChangedEvent
		{
			add => dataChangedEvent += value;
			remove => dataChangedEvent -= value;
		}

		public override event OnReadyCallback OnReadyEvent
		{
			add => onReadyEvent += value;
			remove => onReadyEvent -= value;
		}

		private TgState tgState;
		/// <summary>
		/// This is the centre of the power range: ReadPower keeps values within PowerSeed ±30,
		/// floored at 0. LorvaVoDevice.TrySetSimulatorPowerSeed changes it at run time.
		/// </summary>
		public int PowerSeed { get; set; } = 100;

		public override TgState TgState => tgState;

		public TgSimulatorHwInterface()
		{
			// The simulator starts On, so IsReady is true as soon as it is built.
			tgState = TgState.On;
			SetupTimer();
		}

		protected override void DoDispose()
		{
			DisposeTimer();
			dataChangedEvent?.RemoveAllHandlers();
			onReadyEvent?.RemoveAllHandlers();
			tgState = TgState.Off;
		}

		public override bool IsRun() => AppConfig.UseTgSimulatorRun;
		public override bool IsBike() => !AppConfig.UseTgSimulatorRun;

		public override bool IsReady() => TgState == TgState.On;

		public override void ShowTgToolbar(bool show)
		{
			log.Debug((show ? "Showing" : "Hiding") + " Lorvavo Toolbar");
		}

		public override void StartTraining()
		{
			if (Debug)
				log.Debug("Start training");
		}

		public override void PauseTraining()
		{
			if (Debug)
				log.Debug("Pause training");
		}

		public override void ResumeTraining()
		{
			if (Debug)
				log.Debug("Resume training");
		}

		public override void StopTraining()
		{
			if (Debug)
				log.Debug("Stop training");
		}

		#region Measure point

		private readonly Random randomGenerator = new Random();
		private readonly Dictionary<SydenorAttribute, double?> values = new Dictionary<SydenorAttribute, double?>();

		public override int ReadPower()
		{
			// With the default seed of 100, power walks by -10..8 W per read and stays within
			// 70..130. A seed of 20 gives the range 0..50.
			return (int)UpdateValue(SydenorAttribute.Power, -10, 9,
				Math.Max(0, PowerSeed - 30), PowerSeed + 30);
		}

		public override int ReadCadence()
		{
			return (int)UpdateValue(SydenorAttribute.Cadence, -3, 4, 40, 70);
		}

		public override double ReadSpeed()
		{
			return UpdateValue(SydenorAttribute.Speed, -2, 3, 3, 15);
		}

		public override int ReadHeartRate()
		{
			return (int)UpdateValue(SydenorAttribute.HeartRate, -3, 4, 70, 210);
		}

		/// <summary>
		/// On the first read the attribute has no entry, so the null falls back to 0. Random.Next
		/// excludes its upper bound, so a step of (-3, 4) lies in -3..3. For example, the first
		/// cadence read is 0 plus a step, which clamps up to 40, so each walk starts at its floor.
		/// </summary>
		private double UpdateValue(SydenorAttribute attribute, int nextMin, int nextMax, double min, double max)
		{
			double value = values.GetValueOrDefault(attribute) ?? default;
			value = (value + randomGenerator.Next(nextMin, nextMax)).Clamp(min, max);
			values[attribute] = value;
			return value;
		}

		#endregion

		#region Resistance

		public override void SetPower(int power)
		{
		}

		public override void SetSimulation(double slope, double cwr, double crr, double weight)
		{
		}

		#endregion

		private void SetupTimer()
		{
			if (timer != null)
			{
				log.Error("Timer not null, disposing and recreating");
				DisposeTimer();
			}

			// A due time of 0 fires the first tick immediately, then every 1000 ms, through the
			// UITimerCallbackMonitor wrapper.
			timer = new Timer(new UITimerCallbackMonitor(TimerCallback), null, 0, 1000);
		}

		private void DisposeTimer()
		{
			if (timer != null)
			{
				timer.Dispose();
				timer = null;
			}
		}

		private void TimerCallback(object state)
		{
			// Skips a tick that arrives after DisposeTimer has nulled the timer.
			if (timer == null)
				return;

			// The arguments follow DataChangedCallback order: power, cadence, heart rate, speed.
			dataChangedEvent?.Call(this, ReadPower(), ReadCadence(), ReadHeartRate(), ReadSpeed());
		}
	}
}
