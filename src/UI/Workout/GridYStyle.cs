/*
 * Y grid line styles: plain dashed, or dashed fading out to the right or left.
 */
namespace Sydenor.UI.Workout.Chart.Grids
{
    public enum GridYStyle
    {
        Dashed,
        DashedFadeOutRight,
        DashedFadeOutLeft,
    }
}
