/*
 * Plain-field counterpart of TireSize; From copies the name and circumference into a new instance
 * and maps a null TireSize to null.
 */
namespace Sydenor.UI.Device.TireSize
{
    public class TireSizeData
    {
        public string Name;
        public int Circumference;

        public static TireSizeData From(TireSize tireSize)
        {
            return tireSize == null
                ? null
                : new TireSizeData
                {
                    Name = tireSize.Name,
                    Circumference = tireSize.Circumference
                };
        }
    }
}
