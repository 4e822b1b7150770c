/*
 * Which events a list shows: current, my or upcoming.
 */
namespace Sydenor.UI.Dashboard.Event
{
	public enum EventsListFilter
	{
		Current,
		My,
		Upcoming
	}
}
