/*
 * Feeds a list view organized by section and row: section and row counts, each row's item, an
 * update hook and the row height. Each section header is returned with an autoDestroy flag, and
 * its height comes separately.
 */
using UnityEngine;

namespace PeldaRia.UI.ListView
{
	public interface IListViewDataSource
	{
		int GetSectionCount(UIListView listView);
		int GetRowCount(UIListView listView, int section);

		UIListViewItem GetItem(UIListView listView, int section, int row);
		void UpdateItem(UIListView listView, int section, int row);
		float GetItemHeight(UIListView listView, int section, int row);

		UIRect GetHeader(UIListView listView, int section, out bool autoDestroy);
		float GetHeaderHeight(UIListView listView, int section);
	}
}
