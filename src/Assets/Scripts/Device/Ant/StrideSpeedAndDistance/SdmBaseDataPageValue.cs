/*
 * Decodes stride sensor page speed by adding byte 5 divided by 256 to the value Lsn reads from
 * byte 4. For example, 3 and 128 give 3.5.
 */
using PeldaRia.Utils;
using static PeldaRia.Utils.BitConvertHelper;

namespace Sydenor.Backend.Device.Ant.StrideSpeedAndDistance
{
    /// <summary>
    /// ANT-FS data types supplementary information
    /// so for 1-4 pages
    /// </summary>
    public abstract class SdmBaseDataPageValue : SdmBasePageValue {

        public readonly double Speed;

        protected SdmBaseDataPageValue(byte[] data) : base(data) {
            var sneHigh = Lsn(data, 4);
            var sneLow = ToUInt8(data, 5);
            this.Speed = sneHigh + (sneLow / 256.0);
        }

    }
}
