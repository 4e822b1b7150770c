/*
 * Base for parsed values that always report CommandResponseCode.Success, so only a thrown parsing
 * exception can signal a failure.
 */
using Sydenor.Backend.Device.Commands;
using System;

namespace Sydenor.Backend.Device.Ble.Characteristic
{
	public abstract class SuccessOnlyCharacteristicValue : BaseCharacteristicValue
	{
		protected SuccessOnlyCharacteristicValue(Guid id, byte[] data) : base(id, data)
		{
		}

		public override CommandResponseCode ToDeviceCommandResponseCode()
		{
			return CommandResponseCode.Success;
		}
	}
}
