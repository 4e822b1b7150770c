/*
 * The kinds of trainer feature: resistance level or wheel size.
 */
namespace Sydenor.UI.Device.ClassicTrainers
{
    public enum TrainerFeatureType
    {
        ResistanceLevel,
        WheelSize,    
    }
}
