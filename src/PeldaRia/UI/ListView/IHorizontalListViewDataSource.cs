/*
 * Supplies a horizontal list view with its item count, each item by index, and each item's width.
 */
using UnityEngine;

namespace PeldaRia.UI.ListView
{
	public interface IHorizontalListViewDataSource
	{
		int GetItemCount(UIHorizontalListView listView);
		UIListViewItem GetItem(UIHorizontalListView listView, int index);
		float GetItemWidth(UIHorizontalListView listView, int index);
	}
}
