/*
 * Holds a wheel circumference parameter and converts it to and from a two-byte unsigned value
 * scaled by ten, so one decimal place survives the round trip.
 */
using Sydenor.Backend.Utils.IO;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    public class CircumferenceParams : BaseParams
    {
        public double Circumference { get; }

        public CircumferenceParams(double circumference)
        {
            Circumference = circumference;
        }

        public CircumferenceParams(byte[] data)
            : base(data, requiredSize: 2)
        {
            // Dividing by a double keeps the tenth, so a raw 2105 becomes 210.5.
            Circumference = BitConvertHelper.ToUInt16(data, index: 0) / (double)10;
        }

        public override int GetHashCode()
        {
            return Circumference.GetHashCode();
        }

        protected override byte[] GenerateBytes()
        {
            var writer = new MemoryStreamWriter();
            // The cast truncates after scaling, so 210.57 is written as 2105.
            writer.Write((ushort)(Circumference * 10));
            return writer.GetBytes();
        }
    }

    public static class CircumferenceParamsExtension
    {
        public static string ToLogString(this CircumferenceParams param)
        {
            return $"{param.GetType()} [circumference: {param.Circumference}]";
        }
    }
}
