/*
 * Holds a crank length and converts it to and from the wire value, which counts half units: a raw
 * 345 reads as 172.5, and 172.5 is written back as 345.
 */
#region

using System;
using PeldaRia.Utils;

#endregion

namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    public class CrankLengthParams : BaseParams
    {
        public double CrankLength { get; private set; }

        public CrankLengthParams(double crankLength)
        {
            CrankLength = crankLength;
        }

        public CrankLengthParams(byte[] data, int requiredSize) : base(data, requiredSize)
        {
            CrankLength = BitConvertHelper.ToInt16(data, 0) / 2f;
        }

        protected override byte[] GenerateBytes()
        {
            var writer = new Sydenor.Backend.Utils.IO.MemoryStreamWriter(2);
            // Rounding snaps a length such as 172.3 (344.6 half units) to the nearest raw step,
            // 345.
            writer.Write((ushort) Math.Round(CrankLength * 2));
            return writer.GetBytes();
        }
    }
}
