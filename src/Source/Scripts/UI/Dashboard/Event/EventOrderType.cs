/*
 * Key for sorting events: StartTime, which is the default, or RaceLength.
 */
namespace Sydenor.UI.Dashboard.Event
{
	public enum EventOrderType
	{
		StartTime,
		RaceLength
	}
}
