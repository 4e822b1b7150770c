/*
 * Base of the bicycle power page values. The constructor reads byte 0 as the page number, and each
 * subclass calls CheckPage so a reader built for another page throws ArgumentException, which
 * AntDevice logs and then drops.
 */
using System;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ant.BikePower
{
    public abstract class BaseBikePowerPageValue : BasePageValue
    {
        public static BikePowerPage ParsePageType(byte b)
        {
            // A plain cast with no check: an unlisted byte gives an undefined enum value.
            return (BikePowerPage) b;
        }

        public BikePowerPage Page { get; }

        protected BaseBikePowerPageValue(byte[] data) : base(AntDeviceType.BikePower, data)
        {
            Page = ParsePageType(RawData[0]);
        }

        protected void CheckPage(BikePowerPage page)
        {
            if (Page != page)
            {
                throw new ArgumentException($"Mismatching page reader used, page: {Page}, should be: {page}");
            }
        }

        public override CommandResponseCode ToDeviceCommandResponseCode()
        {
            // Every bicycle power page answers a command as Success.
            return CommandResponseCode.Success;
        }
    }
}
