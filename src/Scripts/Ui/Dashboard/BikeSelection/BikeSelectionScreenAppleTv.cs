/*
 * Apple TV uses the desktop bike selection screen unchanged.
 */
namespace Sydenor.UI.Dashboard.BikeSelection
{
    public class BikeSelectionScreenAppleTv : BikeSelectionScreenDesktop
    {
    }
}
