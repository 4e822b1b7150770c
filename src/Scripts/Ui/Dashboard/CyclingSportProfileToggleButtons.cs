/*
 * The two sport profile toggle options: cycling and running.
 */
namespace Sydenor.UI.Dashboard
{
    public enum CyclingSportProfileToggleButtons
    {
        Cycling,
        Running
    }
}
