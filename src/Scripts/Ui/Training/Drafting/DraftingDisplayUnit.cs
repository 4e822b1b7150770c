/*
 * Unit for showing drafting: Percent, which is the default value 0, or Watt.
 */
namespace Sydenor.UI.Training.Drafting
{
    public enum DraftingDisplayUnit
    {
        Percent,
        Watt
    }
}
