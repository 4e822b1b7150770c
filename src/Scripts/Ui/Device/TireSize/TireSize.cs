/*
 * Immutable tire size that pairs a name with a circumference; From converts the plain-field data
 * form and maps a null input to null.
 */
namespace Sydenor.UI.Device.TireSize
{
    public class TireSize
    {
        public string Name { get; }
        public int Circumference { get; }

        public TireSize(string name, int circumference)
        {
            Name = name;
            Circumference = circumference;
        }

        public static TireSize From(TireSizeData data)
        {
            return data == null ? null : new TireSize(data.Name, data.Circumference);
        }
    }
}
