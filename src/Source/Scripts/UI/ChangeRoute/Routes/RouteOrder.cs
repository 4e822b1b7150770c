/*
 * Sort direction for routes, with Ascending as value 0 and the default.
 */
namespace Sydenor.UI.ChangeRoute.Routes
{
	public enum RouteOrder
	{
		Ascending,
		Descending
	}
}
