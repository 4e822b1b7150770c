/*
 * Key for sorting routes, with Default first as value 0.
 */
namespace Sydenor.UI.ChangeRoute.Routes
{
    public enum RouteOrderType
    {
        Default,
        Name,
        Distance,
        Rating,
        AverageGrade,
        MaxGrade
    }
}
