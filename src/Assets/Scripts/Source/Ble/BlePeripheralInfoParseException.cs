/*
 * Wraps a lower-level exception with a message, for failures while parsing peripheral data.
 */
using System;

namespace Sydenor.Backend.Device.Ble {
	public class BlePeripheralInfoParseException : Exception {
		public BlePeripheralInfoParseException(string message, Exception cause)
				: base(message, cause) {
		}
	}
}
