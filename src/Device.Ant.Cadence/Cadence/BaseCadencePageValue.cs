/*
 * Base for parsed ANT cadence pages. The low seven bits of byte 0 give the page number; for
 * example, 0x85 masks to 0x05. Bytes 4-5 and 6-7 are read as the revolution time and count on
 * every page, and each page reports a Success response code.
 */
using Sydenor.Backend.Device.Ant.Common;
using Sydenor.Backend.Device.Commands;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.Cadence
{
    public abstract class BaseCadencePageValue : BasePageValue
    {
        public static CadencePage ParsePageType(byte b)
        {
            return (CadencePage)(byte)(b & 0x7F);
        }

        public Revolution CadenceRevolution { get; }
        public CadencePage Page { get; }

        protected BaseCadencePageValue(byte[] data) : base(AntDeviceType.CadenceOnly, data)
        {
            Page = ParsePageType(RawData[0]);

            CadenceRevolution = new Revolution
            {
                RawTime = BitConvertHelper.ToUInt16(data, 4),
                Count = BitConvertHelper.ToUInt16(data, 6)
            };
        }

        public override CommandResponseCode ToDeviceCommandResponseCode()
        {
            return CommandResponseCode.Success;
        }
    }
}
