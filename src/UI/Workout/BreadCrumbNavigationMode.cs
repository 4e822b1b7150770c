/*
 * Breadcrumb navigation mode: History, which is the default, or TopMost.
 */
namespace Sydenor.UI.Workout.Common.TopBar
{
    public enum BreadCrumbNavigationMode
    {
        History,
        TopMost,
    }
}
