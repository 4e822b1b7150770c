/*
 * Decodes the raw bytes as UTF-8 each time Value is read. The characteristic id comes from the
 * caller, and no length is checked.
 */
using System;
using System.Text;

namespace Sydenor.Backend.Device.Ble.Characteristic
{
	public class UTF8StringValue : SuccessOnlyCharacteristicValue
	{
		public string Value => Encoding.UTF8.GetString(this.RawData);

        public UTF8StringValue(Guid characteristic, byte[] data) : base(characteristic, data)
        {
            
        }
    }
}
