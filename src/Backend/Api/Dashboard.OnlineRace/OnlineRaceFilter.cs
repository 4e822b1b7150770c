/*
 * Enums choosing which online races a list shows and its sort order.
 */
namespace Sydenor.UI.Dashboard.OnlineRace
{
	public enum OnlineRacesListFilter
	{
		Current,
		My,
		Upcoming,
	}
	
	public enum OnlineRaceOrder
	{
		Ascending,
		Descending,
	}

	public enum OnlineRaceOrderType
	{
		StartTime,
		RaceLength
	}
}
