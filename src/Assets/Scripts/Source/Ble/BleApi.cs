/*
 * Collects GATT service and characteristic UUIDs as static Guid fields, grouped in the nested
 * Services and Characteristics classes. Assigned 16-bit numbers are widened to full 128-bit UUIDs
 * by FromShort, which places them in the Bluetooth base UUID. Vendor services and characteristics
 * are written out as full UUID strings. Every field is static readonly and is built when its
 * nested class is first used, so callers can compare them directly with Guids reported by a
 * peripheral.
 */
using System;

namespace Sydenor.Backend.Device.Ble {
	/// <summary>
	/// GATT service and characteristic UUIDs of the Bluetooth SIG profiles and of the vendor protocols the app speaks.
	/// </summary>
	public static class BleApi {
		/// <summary>
		/// Tail shared by every 16-bit assigned number; only the first group of the UUID differs
		/// between them.
		/// </summary>
		private const string BaseUuidSuffix = "-0000-1000-8000-00805F9B34FB";

		/// <summary>
		/// Full UUID of a 16 bit Bluetooth SIG assigned number.
		/// </summary>
		private static Guid FromShort(ushort shortUuid) {
			// Pads the number to four uppercase hex digits after "0000", so FromShort(0x1814)
			// yields 00001814-0000-1000-8000-00805F9B34FB, a hyphenated 36 character string that
			// the Guid constructor parses.
			return new Guid($"0000{shortUuid:X4}{BaseUuidSuffix}");
		}

		/// <summary>
		/// Service UUIDs; ScanPriorities groups several of them by the data or control a scanned
		/// device offers.
		/// </summary>
		public static class Services {
			// Bluetooth SIG
			public static readonly Guid Rsc = FromShort(0x1814);
			public static readonly Guid Csc = FromShort(0x1816);
			public static readonly Guid CyclingPower = FromShort(0x1818);
			public static readonly Guid DeviceInfo = FromShort(0x180A);
			public static readonly Guid HeartRate = FromShort(0x180D);
			public static readonly Guid Battery = FromShort(0x180F);
			public static readonly Guid FitnessMachine = FromShort(0x1826);

			// Vendors
			public static readonly Guid TacxFec = new Guid("6E40FEC1-B5A3-F393-E0A9-E50E24DCCA9E");
			public static readonly Guid EliteTrainers = new Guid("347B0001-7635-408B-8918-8FF3949CE592");
			public static readonly Guid CycleOps = new Guid("C0F4013A-A837-4165-BAB9-654EF70747C6");
			/// <summary>
			/// The Atom and Atom X services differ only in their first group (1223 and 1323), and
			/// so do their write and read characteristics below.
			/// </summary>
			public static readonly Guid WattbikeAtom = new Guid("B4CC1223-BC02-4CAE-ADB9-1217AD2860D1");
			public static readonly Guid WattbikeAtomX = new Guid("B4CC1323-BC02-4CAE-ADB9-1217AD2860D1");
			public static readonly Guid StagesConfiguration = new Guid("A026EE0B-0A7D-4AB3-97FA-F1500F9FEB8B");
			public static readonly Guid GymConnect = new Guid("D18A1000-BB44-4C7B-A8C8-8E6A2C0B7E04");
			public static readonly Guid LorvaVoSt = new Guid("2F5A0001-6C5E-4B1A-9C3D-7E4B1F0A6D10");
		}

		/// <summary>
		/// Characteristic UUIDs, grouped by the service they belong to; the group comment places
		/// the Allaria control point in the cycling power service.
		/// </summary>
		public static class Characteristics {
			// Device information
			public static readonly Guid ModelNumber = FromShort(0x2A24);
			public static readonly Guid SerialNumber = FromShort(0x2A25);
			public static readonly Guid FirmwareRevision = FromShort(0x2A26);
			public static readonly Guid HardwareRevision = FromShort(0x2A27);
			public static readonly Guid SoftwareRevision = FromShort(0x2A28);
			public static readonly Guid ManufactureNameString = FromShort(0x2A29);
			public static readonly Guid PnPId = FromShort(0x2A50);

			// Battery
			public static readonly Guid BatteryLevel = FromShort(0x2A19);

			// Heart rate
			public static readonly Guid HrMeasurement = FromShort(0x2A37);
			public static readonly Guid BodySensorLocation = FromShort(0x2A38);

			// Running speed and cadence
			public static readonly Guid RscMeasurement = FromShort(0x2A53);

			// Cycling speed and cadence
			public static readonly Guid ScControlPoint = FromShort(0x2A55);
			/// <summary>
			/// In this code base, CscFeature bits are read with FeatureFlags and CscMeasurement
			/// flags with MeasurementFlags, and both use wheel as bit 1 and crank as bit 2.
			/// </summary>
			public static readonly Guid CscMeasurement = FromShort(0x2A5B);
			public static readonly Guid CscFeature = FromShort(0x2A5C);
			public static readonly Guid SensorLocation = FromShort(0x2A5D);

			// Cycling power
			public static readonly Guid CyclingPowerMeasurement = FromShort(0x2A63);
			public static readonly Guid CyclingPowerFeature = FromShort(0x2A65);
			public static readonly Guid CyclingPowerControlPoint = FromShort(0x2A66);

			// Fitness machine
			public static readonly Guid FitnessMachineFeature = FromShort(0x2ACC);
			public static readonly Guid IndoorBikeData = FromShort(0x2AD2);
			public static readonly Guid FitnessMachineControlPoint = FromShort(0x2AD9);
			public static readonly Guid FitnessMachineStatus = FromShort(0x2ADA);

			// Tacx FE-C over BLE
			public static readonly Guid TacxFecRead = new Guid("6E40FEC2-B5A3-F393-E0A9-E50E24DCCA9E");
			/// <summary>
			/// The read and write characteristics share the TacxFec service's UUID and differ only
			/// in the last digit of the first group: FEC1, FEC2 and FEC3.
			/// </summary>
			public static readonly Guid TacxFecWrite = new Guid("6E40FEC3-B5A3-F393-E0A9-E50E24DCCA9E");

			// Elite
			public static readonly Guid EliteBreak = new Guid("347B0012-7635-408B-8918-8FF3949CE592");
			public static readonly Guid EliteSystemWeight = new Guid("347B0018-7635-408B-8918-8FF3949CE592");
			public static readonly Guid EliteTrainerCapabilities = new Guid("347B0019-7635-408B-8918-8FF3949CE592");

			// CycleOps
			public static readonly Guid CycleOpsControlPoint = new Guid("CA31A533-A858-4DC7-A650-FDEB6DAD4C14");
			public static readonly Guid CycleOpsFtmsSystemWeight = new Guid("CA31A534-A858-4DC7-A650-FDEB6DAD4C14");

			// Wattbike
			public static readonly Guid WattbikeAtomWrite = new Guid("B4CC1224-BC02-4CAE-ADB9-1217AD2860D1");
			public static readonly Guid WattbikeAtomRead = new Guid("B4CC1225-BC02-4CAE-ADB9-1217AD2860D1");
			/// <summary>
			/// Atom X UUIDs mirror the Atom ones, with 13 in place of 12 in the first group.
			/// </summary>
			public static readonly Guid WattbikeAtomXWrite = new Guid("B4CC1324-BC02-4CAE-ADB9-1217AD2860D1");
			public static readonly Guid WattbikeAtomXRead = new Guid("B4CC1325-BC02-4CAE-ADB9-1217AD2860D1");

			// Stages
			public static readonly Guid StagesRead = new Guid("A026E00C-0A7D-4AB3-97FA-F1500F9FEB8B");

			// LorvaVo
			public static readonly Guid LorvaVoStControlPoint = new Guid("2F5A0002-6C5E-4B1A-9C3D-7E4B1F0A6D10");

			// Allaria (in the cycling power service)
			public static readonly Guid AllariaControlPoint = new Guid("A026E005-0A7D-4AB3-97FA-F1500F9FEB8B");
		}
	}
}
