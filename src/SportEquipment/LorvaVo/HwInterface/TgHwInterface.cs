/*
 * Contract between the Lorvavo device code and the trainer hardware. It covers readiness and sport
 * queries, training control, polled readings and resistance setters. It also has two events: one
 * pushes a full set of readings and one signals readiness.
 */
using System;

namespace Sydenor.Backend.Device.LorvaVo.HwInterface
{
    public delegate void DataChangedCallback(ITgHwInterface hwInterface, int power, int cadence, int heartRate, double speed);

    public delegate void OnReadyCallback(ITgHwInterface hwInterface);

	public interface ITgHwInterface : IDisposable
	{
		event DataChangedCallback DataChangedEvent;

		event OnReadyCallback OnReadyEvent;

		TgState TgState
		{
			get;
		}

		bool IsRun();
		bool IsBike();
		bool IsReady();
		void ShowTgToolbar(bool show);
		void StartTraining();
		void PauseTraining();
		void ResumeTraining();
		void StopTraining();

		int ReadPower();
		int ReadCadence();
		double ReadSpeed();
		int ReadHeartRate();

		void SetPower(int power);
		void SetSimulation(double slope, double cwr, double crr, double weight);
	}
}
