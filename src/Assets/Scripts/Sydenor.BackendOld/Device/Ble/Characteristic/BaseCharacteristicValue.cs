/*
 * Base for parsed characteristic values. It holds the characteristic id and the raw bytes, and
 * each subclass maps itself to a command response code.
 */
using Sydenor.Backend.Device.Commands;
using System;

namespace Sydenor.Backend.Device.Ble.Characteristic
{
	public abstract class BaseCharacteristicValue
	{
		public abstract CommandResponseCode ToDeviceCommandResponseCode();

		protected BaseCharacteristicValue(Guid id, byte[] data)
		{
			this.RawData = data;
			this.Id = id;
		}

		public Guid Id { get; }
		public byte[] RawData { get; }
	}
}
