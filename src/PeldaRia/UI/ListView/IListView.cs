/*
 * Exposes the items a list view currently shows, as an array.
 */
namespace PeldaRia.UI.ListView
{
	public interface IListView
	{
		UIListViewItem[] VisibleItems { get; }
	}
}
