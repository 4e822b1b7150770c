/*
 * Groups advertised service UUIDs by what a scanned device can provide: heart rate, bike power,
 * cadence and speed, run cadence and speed, and control. One service can appear in several groups;
 * FitnessMachine and TacxFec each appear in all four bike groups.
 */
using System;

namespace Sydenor.Backend.Device.Ble.Scan {
	/// <summary>
	/// Advertised services that tell which data and control a scanned device offers.
	/// </summary>
	public static class ScanPriorities {
		public static readonly Guid[] HearRateServices = {
			BleApi.Services.HeartRate
		};

		public static readonly Guid[] BikePowerServices = {
			BleApi.Services.CyclingPower,
			BleApi.Services.FitnessMachine,
			BleApi.Services.TacxFec
		};

		public static readonly Guid[] BikeCadenceServices = {
			BleApi.Services.Csc,
			BleApi.Services.FitnessMachine,
			BleApi.Services.TacxFec
		};

		public static readonly Guid[] BikeSpeedServices = {
			BleApi.Services.Csc,
			BleApi.Services.FitnessMachine,
			BleApi.Services.TacxFec
		};

		public static readonly Guid[] BikeControllableService = {
			BleApi.Services.LorvaVoSt,
			BleApi.Services.TacxFec,
			BleApi.Services.FitnessMachine,
			BleApi.Services.EliteTrainers,
			BleApi.Services.CycleOps,
			BleApi.Services.WattbikeAtom,
			BleApi.Services.WattbikeAtomX
		};

		/// <summary>
		/// These are empty arrays, so no advertised service marks a device as offering run power or
		/// run control.
		/// </summary>
		public static readonly Guid[] RunPowerServices = { };

		public static readonly Guid[] RunCadenceServices = {
			BleApi.Services.Rsc
		};

		public static readonly Guid[] RunSpeedServices = {
			BleApi.Services.Rsc
		};

		public static readonly Guid[] RunControllableService = { };
	}
}
