/*
 * Supplies the hardware interface for the BLE adapter, always the OSX implementation here, and the
 * result may be null.
 */
using JetBrains.Annotations;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.HwInterface.Osx;

namespace Sydenor.Backend.Device.Ble {
	public static class BleDeviceAdapterFactory {
		[CanBeNull]
		public static IBleHwInterface CreatePlatformHwInterface() {
			return BleOsxHwInterface.GetInterface();
		}
	}
}
