/*
 * Abstract base that routes both Dispose and the finalizer to a single subclass DoDispose. Dispose
 * runs it at most once, suppresses finalization and then sets IsDisposed. The finalizer calls it
 * only when Dispose never completed.
 */
using System;

namespace Sydenor.Backend.Device.LorvaVo.HwInterface
{
	public abstract class BaseTgHwInterface : ITgHwInterface
	{
		~BaseTgHwInterface() { DoDispose(); }

		protected abstract void DoDispose();

		public bool IsDisposed
		{
			get;
			private set;
		}

		public void Dispose()
		{
			if (IsDisposed)
				return;

			DoDispose();
			GC.SuppressFinalize(this);
			// This is set only after DoDispose returns. If DoDispose throws, IsDisposed stays
			// false and a later Dispose runs it again.
			IsDisposed = true;
		}

		public abstract event DataChangedCallback DataChangedEvent;

		public abstract event OnReadyCallback OnReadyEvent;

		public abstract TgState TgState { get; }

		public abstract bool IsRun();
		public abstract bool IsBike();
		public abstract bool IsReady();
		public abstract void ShowTgToolbar(bool show);
		public abstract void StartTraining();
		public abstract void PauseTraining();
		public abstract void ResumeTraining();
		public abstract void StopTraining();

		public abstract int ReadPower();
		public abstract int ReadCadence();
		public abstract double ReadSpeed();
		public abstract int ReadHeartRate();

		public abstract void SetPower(int power);
		public abstract void SetSimulation(double slope, double cwr, double crr, double weight);
	}
}
