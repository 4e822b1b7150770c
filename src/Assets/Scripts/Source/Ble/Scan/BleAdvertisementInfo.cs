/*
 * Holds one BLE advertisement seen while scanning and folds a later advertisement into it. Merge
 * returns a new instance and leaves this one unchanged. It takes the peripheral, RSSI and
 * connectibility from the newer advertisement. CreateDeviceInfo passes the record to
 * BleDeviceInfoHelper to build a DeviceInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Scan;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ble.Scan {
	/// <summary>
	/// Advertisement of a BLE peripheral received while scanning.
	/// </summary>
	public class BleAdvertisementInfo : IAdvertisementInfo {
		private static readonly NLogger log = SydenorLogger.GetLogger();

		public BlePeripheralInfo Peripheral { get; }
		public int Rssi { get; }
		public bool Connectible { get; }
		public List<Guid> Services { get; }
		public byte[] ManufacturerSpecificData { get; }

		public BleAdvertisementInfo(BlePeripheralInfo peripheral, int rssi, bool connectible, List<Guid> services,
				byte[] manufacturerSpecificData) {
			// Only the peripheral is required; services and manufacturer data may be null, and
			// Merge handles both.
			Peripheral = peripheral ?? throw new ArgumentNullException(nameof(peripheral));
			Rssi = rssi;
			Connectible = connectible;
			Services = services;
			ManufacturerSpecificData = manufacturerSpecificData;
		}

		/// <summary>
		/// Newer advertisement wins, services of both are kept (a peripheral may advertise them in turns).
		/// </summary>
		public IAdvertisementInfo Merge(IAdvertisementInfo newInfo) {
			if (newInfo == null) {
				return this;
			}

			// An info of any other type is logged and ignored, so the current data is kept.
			if (!(newInfo is BleAdvertisementInfo newBleInfo)) {
				log.Warn("IAdvertisementInfo bad type, should be BleAdvertisementInfo");
				return this;
			}

			List<Guid> services = null;
			// Services stay null only when neither advertisement has any. Otherwise the union
			// keeps the existing ones first, then adds the new ones and drops duplicates; for
			// example, [A,B] merged with [B,C] gives [A,B,C].
			if (Services != null || newBleInfo.Services != null) {
				services = (Services ?? new List<Guid>()).Union(newBleInfo.Services ?? new List<Guid>()).ToList();
			}

			// Manufacturer data from the older advertisement is kept when the newer one has none.
			return new BleAdvertisementInfo(newBleInfo.Peripheral, newBleInfo.Rssi, newBleInfo.Connectible, services,
					newBleInfo.ManufacturerSpecificData ?? ManufacturerSpecificData);
		}

		public DeviceInfo CreateDeviceInfo() {
			return BleDeviceInfoHelper.CreateFromAdvInfo(this);
		}

		public override string ToString() {
			var services = Services == null ? "None" : string.Join(",", Services.Select(s => s.OsxString()));
			return $"services: {services}, connectible: {Connectible}, rssi: {Rssi}";
		}
	}
}
