/*
 * Wraps a single trainer hardware interface and hands out one LorvaVoDevice per device address for
 * it. Its state follows the hardware: Unavailable without an interface, NotReady until the
 * hardware reports ready, then On, at which point the trainer toolbar is hidden. Static bike and
 * run descriptions feed a default device-set layout that routes every role to that one device.
 * Scanning is unsupported. Disposing restores the toolbar, stops training and disposes the
 * hardware interface.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.LorvaVo.HwInterface;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.LorvaVo
{
#pragma warning disable CA1001 // Types that own disposable fields should be disposable
	public class LorvaVoDeviceAdapter : DeviceAdapter
#pragma warning restore CA1001 // Types that own disposable fields should be disposable
	{
		private static readonly NLogger log = SydenorLogger.GetLogger();

		private static bool Debug => log.IsDebugEnabled && AppConfig.DebugTgAdapter;

		private readonly ITgHwInterface hwInterface;

		/// <summary>
		/// The bike and run descriptions share the name and attributes and differ only in source
		/// types.
		/// </summary>
		private static DeviceInfo BikeDeviceInfo { get; } = new DeviceInfo.DeviceInfoBuilder(
				ConnectionInterface.LorvaVo,
				"LorvavoBike")
				.Name("Lorvavo")
				.AddAttributes(SydenorAttribute.Power,
						SydenorAttribute.Cadence,
						SydenorAttribute.Speed,
						SydenorAttribute.HeartRate)
				.AddSourceTypes(
					DeviceSourceType.CyclingPower |
					DeviceSourceType.HeartRate |
					DeviceSourceType.CyclingCadence |
					DeviceSourceType.CyclingControllable)
				.Build();

		private static DeviceInfo RunDeviceInfo { get; } = new DeviceInfo.DeviceInfoBuilder(
				ConnectionInterface.LorvaVo,
				"LorvavoRun")
				.Name("Lorvavo")
				.AddAttributes(
					SydenorAttribute.Power,
					SydenorAttribute.Cadence,
					SydenorAttribute.Speed,
					SydenorAttribute.HeartRate)
				.AddSourceTypes(
					DeviceSourceType.HeartRate |
					DeviceSourceType.RunningPower |
					DeviceSourceType.RunningSpeed |
					DeviceSourceType.RunningCadence |
					DeviceSourceType.RunningControllable)
				.Build();

		/// <summary>
		/// Each list holds one entry and is shared by several device-set sources below.
		/// </summary>
		private static readonly List<DeviceInfoData> BikeDeviceInfoData = new List<DeviceInfoData>() { BikeDeviceInfo.ToData() };
		private static readonly SourceDeviceData BikeSourceDeviceData = new SourceDeviceData() { Devices = BikeDeviceInfoData, Type = SourceDeviceType.SimpleDevice };

		private static readonly List<DeviceInfoData> RunDeviceInfoData = new List<DeviceInfoData>() { RunDeviceInfo.ToData() };
		private static readonly SourceDeviceData RunSourceDeviceData = new SourceDeviceData() { Devices = RunDeviceInfoData, Type = SourceDeviceType.SimpleDevice };

		/// <summary>
		/// Every bike role points at the bike device, with its own ResistanceController source. The
		/// run set has no resistance source.
		/// </summary>
		public static readonly DeviceSetData DefaultDeviceSetData = new DeviceSetData()
		{
			BikeDeviceSet = new BikeDeviceSetData()
			{
				Devices = BikeDeviceInfoData,
				Type = SourceDeviceType.BikeDeviceSet,
				PowerSource = BikeSourceDeviceData,
				HeartRateSource = BikeSourceDeviceData,
				CadenceSource = BikeSourceDeviceData,
				ResistanceControllerSource = new SourceDeviceData()
				{
					Devices = BikeDeviceInfoData,
					Type = SourceDeviceType.ResistanceController,
				},
				ClassicTrainer = null,
				TireSize = null,
				BikeType = BikeType.Unspecified
			},
			RunDeviceSet = new RunDeviceSetData()
			{
				Devices = RunDeviceInfoData,
				Type = SourceDeviceType.RunDeviceSet,
				SpeedSource = RunSourceDeviceData,
				HeartRateSource = RunSourceDeviceData,
				CadenceSource = RunSourceDeviceData
			}
		};

		/// <summary>
		/// A null hwInterface leaves the adapter Unavailable and unsubscribed. CreateDevice then
		/// returns null and ReleaseDevice returns false.
		/// </summary>
		public LorvaVoDeviceAdapter([CanBeNull] ITgHwInterface hwInterface, [NotNull] IDeviceEnvironment settings)
		: base(settings, null)
		{
			if (hwInterface == null)
			{
				State = DeviceAdapterState.Unavailable;
				return;
			}

			this.hwInterface = hwInterface;
			// The subscription happens before the IsReady check, so a ready signal between the two
			// still reaches OnReadyCallback. If the hardware is already ready, the callback is run
			// directly.
			hwInterface.OnReadyEvent += OnReadyCallback;

			if (!hwInterface.IsReady())
			{
				State = DeviceAdapterState.NotReady;
				return;
			}

			OnReadyCallback(hwInterface);
		}

#pragma warning disable CA1065 // Do not raise exceptions in unexpected locations
		/// <summary>
		/// Bike is checked before run, so hardware that reports both counts as Cycling.
		/// UpdateUserSettingByDeviceType saves this value as the selected sport profile.
		/// </summary>
		public SportProfile DeviceSport
		{
			get
			{
				CheckDisposed();

				if (State == DeviceAdapterState.Unavailable)
				{
					log.Debug($"Getting device sport while adapter {DeviceAdapterState.Unavailable}.");
					return SportProfile.Unselected;
				}

				if (hwInterface.IsBike())
				{
					return SportProfile.Cycling;
				}

				if (hwInterface.IsRun())
				{
					return SportProfile.Running;
				}

				log.Debug($"Getting device sport while device neither bike nor run.");
				return SportProfile.Unselected;
			}
		}
#pragma warning restore CA1065 // Do not raise exceptions in unexpected locations

		private void OnReadyCallback(ITgHwInterface source)
		{
			State = DeviceAdapterState.On;

			hwInterface.ShowTgToolbar(false);
		}

		protected override ConnectionInterface Interface => ConnectionInterface.LorvaVo;

		protected override bool StartScanInternal()
		{
			throw new NotSupportedException("LorvaVoDeviceAdapter is not supposed to perform scan!");
		}

		protected override void StopScanInternal()
		{
			// nothing to do
		}

		public override BaseDevice CreateDevice(DeviceInfo deviceInfo)
		{
			CheckDisposed();

			if (deviceInfo == null) throw new ArgumentNullException("deviceInfo");

			if (this.hwInterface == null)
				return null;

			if (deviceInfo.Interface != Interface) return null;

			// Creating a device again for a known address returns the existing instance.
			if (IsDeviceCreated(deviceInfo))
			{
				if (Debug)
				{
					log.Debug($"Device {deviceInfo.DebugString()} already exists!");
				}

				return DevicesInternal[deviceInfo.Address];
			}

			LorvaVoDevice d = new LorvaVoDevice(deviceInfo, EnvironmentSettings, hwInterface, messenger);
			// The dictionary is replaced with an extended copy rather than changed in place, so
			// code holding the old dictionary keeps an unchanged snapshot.
			DevicesInternal = new Dictionary<string, BaseDevice>(DevicesInternal) { { d.Address, d } };

			if (Debug)
			{
				log.Debug($"Device {deviceInfo.DebugString()} created!");
			}

			return d;
		}

		public override bool ReleaseDevice(BaseDevice device)
		{
			CheckDisposed();

			if (this.hwInterface == null)
				return false;

			if (!(device is LorvaVoDevice d)) return false;

			if (Debug)
				log.Debug($"Disposing device {d.DeviceInfo.DebugString()}!");

			return base.ReleaseDevice(d);
		}

		protected override void DoDisposeManaged()
		{
			base.DoDisposeManaged();
			Reset();
			if (this.hwInterface != null)
			{
				this.hwInterface.OnReadyEvent -= OnReadyCallback;
				this.hwInterface.ShowTgToolbar(true);
				this.hwInterface.StopTraining();
			}
		}

		protected override void DoDisposeUnmanaged()
		{
			base.DoDisposeUnmanaged();
			// The adapter takes ownership of the hardware interface it was given and disposes it
			// here.
			if (this.hwInterface is IDisposable disposable)
				disposable.Dispose();
		}

		public override SignalStrength SignalStrength(string deviceAddress)
		{
			return null;
		}
	}
}
