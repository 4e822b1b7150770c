/*
 * Model codes and command bytes whose names end in the hex form of their value, for example 0X1A
 * is 26 and 0XBB is 187.
 */
namespace Sydenor.Backend.Device.Ble.Wattbike
{
    public enum Model
    {
        Atom0X1A = 26,
        /// <summary>
        /// Pt0X1C and Atom0X1C both have the value 28, so a value of 28 cannot tell them apart and
        /// may print as either name.
        /// </summary>
        Pt0X1C = 28,
        Nucleus0X1D = 29,
        AtomX0X1E = 30,
        Atom0X1C = 28,
        Atom0X26 = 38
    }

    public enum WattbikeCommand : byte
    {
        AtomInit0X39 = 57,
        SetWeight0XBB = 187,
        GetWeight0XBC = 188
    }
}
