/*
 * Supplies a single-section list view with one recycled RacersListItemView per rider in Data,
 * alternating row backgrounds. It passes its fixed leader id and external flag into each item's
 * SetData.
 */
using System.Collections.Generic;
using Sydenor.Backend.Event;
using PeldaRia.UI;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Dashboard.Event.StartList
{
	public class RacersDataSource : IListViewDataSource
	{
		private const string RecycleId = "RacersView";
		/// <summary>
		/// -1 by default, so no rider is marked as leader unless a real id is given.
		/// </summary>
		private readonly int groupRideLeaderId;
		private readonly bool isExternal;

		public List<EventRiderData> Data = new List<EventRiderData>();
		
		public RacersDataSource(int groupRideLeaderId = -1, bool isExternal = false)
		{
			this.groupRideLeaderId = groupRideLeaderId;
			this.isExternal = isExternal;
		}
		
		public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
		{
			autoDestroy = true;
			return null;
		}

		public float GetHeaderHeight(UIListView listView, int section)
		{
			return 00;
		}

		public UIListViewItem GetItem(UIListView listView, int section, int row)
		{
			// Data is a List, so ElementAt indexes directly; row must be below Data.Count.
			EventRiderData cellData = System.Linq.Enumerable.ElementAt(Data, row);
			// Reuses a pooled item with the same recycle id before creating a new one under the
			// list view.
			RacersListItemView item = (RacersListItemView) listView.GetRecycledItem(RecycleId);
			
			if (item == null)
			{
				item = UIRect.Create<RacersListItemView>(listView.transform);
				item.RecycleId = RecycleId;
			}

			// Odd rows are clear and even rows are Black25, e.g. row 0 dark and row 1 clear.
			item.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;

			item.SetData(cellData, groupRideLeaderId, isExternal);
			return item;
		}

		public int GetRowCount(UIListView listView, int section)
		{
			return Data.Count;
		}

		public int GetSectionCount(UIListView listView)
		{
			return 1;
		}

		public void UpdateItem(UIListView listView, int section, int row)
		{
			// Rows that are not currently visible are skipped; they are filled by GetItem when
			// scrolled into view.
			RacersListItemView item = listView.GetVisibleItem(new ListViewPath(section, row)) as RacersListItemView;
			if (item == null) {
				return;
			}
			
			EventRiderData cellData = System.Linq.Enumerable.ElementAt(Data, row);
			item.SetData(cellData, groupRideLeaderId, isExternal);
		}

		public float GetItemHeight(UIListView listView, int section, int row)
		{
			// Equals RacersListItemView.ViewHeight, which is written out separately; change both
			// together.
			return 80;
		}
	}
}
