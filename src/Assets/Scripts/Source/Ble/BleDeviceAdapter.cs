/*
 * Connects the platform BLE hardware interface to the generic device adapter. The constructor gets
 * the interface, sets the adapter state from the native Bluetooth state, and keeps that state in
 * sync through the state-changed event. During a scan, each advertisement is merged into a cache
 * and recorded as a discovered DeviceInfo. A discovery message is published only for named,
 * connectible peripherals. CreateDevice builds BleDevice objects over the same hardware interface
 * and stores them by address. SignalStrength reads from those devices first and otherwise from the
 * scan cache, which DeviceInfoChangedMessage handling also refreshes. Without a hardware interface
 * the adapter stays Unavailable, scanning returns false and device creation returns null.
 */
using System;
using System.Collections.Generic;
using SuppressMessageAttribute = System.Diagnostics.CodeAnalysis.SuppressMessageAttribute;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Scan;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Device.Scan;
using Sydenor.Backend.Settings;
using Sydenor.UI.Device;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble {
	public class BleDeviceAdapter : DeviceAdapter, IHandle<DeviceInfoChangedMessage> {
		private static readonly NLogger log = SydenorLogger.GetLogger();
		private readonly IBleHwInterface hwInterface;

		private readonly ScanDevicesCache scanDevicesCache = new ScanDevicesCache();

		/// <summary>
		/// Debug logging needs both the logger's debug level and the BLE adapter config flag.
		/// </summary>
		private static bool Debug => log.IsDebugEnabled && AppConfig.DebugBleAdapter;

		/// <summary>
		/// The adapter counts as disposed only when the base is disposed and the hardware interface
		/// is either absent or disposed too.
		/// </summary>
		public override bool IsDisposed => base.IsDisposed && (hwInterface == null || hwInterface.IsDisposed);

		public BleDeviceAdapter([NotNull] IDeviceEnvironment settings) : base(settings) {
			hwInterface = BleDeviceAdapterFactory.CreatePlatformHwInterface();
			// With no interface, no state callback is registered, which is why DoDisposeManaged
			// only unregisters it when hwInterface exists.
			if (hwInterface == null) {
				State = DeviceAdapterState.Unavailable;
				return;
			}

			RegisterEvent(OnHwInterfaceBluetoothStateChanged);
			State = StateFromNativeState(hwInterface.BleState);
		}

		protected override ConnectionInterface Interface => ConnectionInterface.BLE;

		protected override bool StartScanInternal() {
			// State is On only when the native state mapped from BleState.On, so Off, resetting or
			// unauthorized adapters refuse to scan.
			if (State != DeviceAdapterState.On) {
				return false;
			}

			if (hwInterface == null) {
				return false;
			}

			try {
				// Advertisements are delivered to PeripheralDiscoveredAction; an
				// UnauthorizedAccessException from the interface is reported as a failed start
				// instead of propagating.
				hwInterface.ScanForPeripheralsWithServices(null, PeripheralDiscoveredAction);
			} catch (UnauthorizedAccessException) {
				return false;
			}

			return true;
		}

		protected override void StopScanInternal() {
			hwInterface?.StopScan();
		}

		[CanBeNull]
		public override BaseDevice CreateDevice([NotNull] DeviceInfo deviceInfo) {
			CheckDisposed();

			if (deviceInfo == null) {
				throw new ArgumentNullException(nameof(deviceInfo));
			}

			if (hwInterface == null) {
				return null;
			}

			// Only infos for the BLE interface are handled here; any other interface yields null
			// rather than an exception.
			if (deviceInfo.Interface != Interface) {
				return null;
			}

			// Creation is idempotent per address: an existing device is returned instead of
			// building a second one for the same info.
			if (IsDeviceCreated(deviceInfo)) {
				if (Debug) {
					log.Debug($"Device {deviceInfo.DebugString()} already exists!");
				}

				return DevicesInternal[deviceInfo.Address];
			}

			var bleDevice = new BleDevice(deviceInfo, EnvironmentSettings, hwInterface, messenger);
			scanDevicesCache.Update(deviceInfo);

			// The map is replaced by a copy holding the new device rather than mutated, so code
			// holding the previous dictionary keeps an unchanged snapshot.
			DevicesInternal = new Dictionary<string, BaseDevice>(DevicesInternal) {
				[bleDevice.Address] = bleDevice
			};
			if (Debug) {
				log.Debug($"Device {deviceInfo.DebugString()} created!");
			}

			return bleDevice;
		}

		public override bool ReleaseDevice(BaseDevice device) {
			CheckDisposed();
			if (!(device is BleDevice bleDevice)) {
				return false;
			}

			return base.ReleaseDevice(bleDevice);
		}

		private void OnHwInterfaceBluetoothStateChanged(IBleHwInterface sender, BleState state) {
			State = StateFromNativeState(state);
		}

		protected override void DoDisposeManaged() {
			// Reset runs before the state callback is removed; the null check mirrors the
			// constructor's conditional registration.
			Reset();
			if (hwInterface != null) {
				UnRegisterEvent(OnHwInterfaceBluetoothStateChanged);
			}

			base.DoDisposeManaged();
		}

		protected override void DoDisposeUnmanaged() {
			// The hardware interface is disposed only after the base has released its own
			// unmanaged state.
			base.DoDisposeUnmanaged();
			hwInterface?.Dispose();
		}

		protected override void CheckDisposed() {
			base.CheckDisposed();
			// Beyond the base checks, a disposed hardware interface makes every method that calls
			// this throw ObjectDisposedException.
			if (hwInterface != null && hwInterface.IsDisposed) {
				throw new ObjectDisposedException(nameof(hwInterface));
			}
		}

		[CanBeNull]
		public override SignalStrength SignalStrength(string deviceAddress) {
			CheckDisposed();

			// A created device takes precedence; otherwise the value last cached during scanning
			// is used, or null if the address was never seen.
			var device = DevicesInternal.GetValueOrDefault(deviceAddress, null);
			if (device != null) {
				return device.SignalStrength;
			}

			return scanDevicesCache.Get(deviceAddress)?.SignalStrength;
		}

		public void Handle(DeviceInfoChangedMessage message) {
			var info = message.DeviceInfo;
			if (info.Interface == Interface) {
				scanDevicesCache.Update(info);
			}
		}

		/// <summary>
		/// These wrappers forward subscriptions directly to the hardware interface's events and
		/// require a non-null interface.
		/// </summary>
		public void RegisterEvent(BluetoothStateChangedCallback bluetoothStateChangedCallback) {
			hwInterface.BluetoothStateChangedEvent += bluetoothStateChangedCallback;
		}

		public void UnRegisterEvent(BluetoothStateChangedCallback bluetoothStateChangedCallback) {
			hwInterface.BluetoothStateChangedEvent -= bluetoothStateChangedCallback;
		}

		[UsedImplicitly]
		[SuppressMessage("ReSharper", "InconsistentNaming")]
		public void RegisterEvent(CharacteristicReadCallback characteristicReadCallback) {
			hwInterface.CharacteristicReadEvent += characteristicReadCallback;
		}

		[UsedImplicitly]
		[SuppressMessage("ReSharper", "InconsistentNaming")]
		public void UnRegisterEvent(CharacteristicReadCallback characteristicReadCallback) {
			hwInterface.CharacteristicReadEvent -= characteristicReadCallback;
		}

		[UsedImplicitly]
		[SuppressMessage("ReSharper", "InconsistentNaming")]
		public void RegisterEvent(CharacteristicWroteCallback characteristicWroteCallback) {
			hwInterface.CharacteristicWroteEvent += characteristicWroteCallback;
		}

		[UsedImplicitly]
		[SuppressMessage("ReSharper", "InconsistentNaming")]
		public void UnRegisterEvent(CharacteristicWroteCallback characteristicWroteCallback) {
			hwInterface.CharacteristicWroteEvent -= characteristicWroteCallback;
		}

		private void PeripheralDiscoveredAction(IBleHwInterface source, BleAdvertisementInfo advInfo) {
			var peripheral = advInfo.Peripheral;
			// Advertisements without an address cannot be keyed in the cache or the discovered
			// map, so they are dropped.
			if (peripheral.Address == null) {
				return;
			}

			// The cache returns the merged advertisement, and the discovered map is overwritten
			// per address, so repeated advertisements update one entry instead of adding more.
			advInfo = scanDevicesCache.Update(advInfo);
			var deviceInfo = scanDevicesCache.GetInfo(peripheral.Address);
			DiscoveredDevicesInternal[peripheral.Address] = deviceInfo;
			TryPublishDiscoveredDeviceMessage(deviceInfo, advInfo);
		}

		private void TryPublishDiscoveredDeviceMessage(DeviceInfo info, BleAdvertisementInfo advInfo) {
			// Unnamed or non-connectible peripherals are still recorded as discovered but are not
			// announced.
			if (!string.IsNullOrEmpty(info.Name) && advInfo.Connectible) {
				PublishDiscoveredDeviceMessage(info);
			}
		}

		/// <summary>
		/// Unauthorized, resetting and off all collapse to NotReady; any value not listed becomes
		/// Unknown.
		/// </summary>
		private static DeviceAdapterState StateFromNativeState(BleState nativeState) {
			switch (nativeState) {
				case BleState.On:
					return DeviceAdapterState.On;
				case BleState.Unavailable:
					return DeviceAdapterState.Unavailable;
				case BleState.Unauthorize:
				case BleState.Reseting:
				case BleState.Off:
					return DeviceAdapterState.NotReady;
			}

			return DeviceAdapterState.Unknown;
		}
	}
}
