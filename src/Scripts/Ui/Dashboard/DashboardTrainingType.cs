/*
 * The kind of training on the dashboard: a route or an online race.
 */
namespace Sydenor.UI.Dashboard
{
    public enum DashboardTrainingType
    {
        Route,
        OnlineRace
    }
}
