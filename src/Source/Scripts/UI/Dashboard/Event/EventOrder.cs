/*
 * Sort direction for events, with Ascending as value 0 and the default.
 */
namespace Sydenor.UI.Dashboard.Event
{
	public enum EventOrder
	{
		Ascending,
		Descending
	}
}
