/*
 * Feeds a one-section list view with the riders in an event's start list, held in the public Data
 * list. GetItem reuses a parked RacersListItemView or creates one, alternates row backgrounds and
 * fills the row with the rider's data. The PowerUnit fixed at construction is passed to every row.
 * UpdateItem refreshes a row only while it is visible.
 */
using System.Collections.Generic;
using Sydenor.Backend.Event;
using Sydenor.Backend.User.Settings;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Dashboard.OnlineRace.StartList
{
    public class RacersDataSource : IListViewDataSource
    {
        private const string RecycleId = "RacersView";
        
        /// <summary>
        /// Row index maps straight to a list index; callers fill or replace this list.
        /// </summary>
        public List<EventRiderData> Data = new List<EventRiderData>();
        private readonly PowerUnit powerUnit;

        /// <summary>
        /// The power unit is fixed for this source's lifetime; a unit change needs a new source.
        /// </summary>
        public RacersDataSource(PowerUnit powerUnit)
        {
            this.powerUnit = powerUnit;
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            var data = Data[row];
            
            // A recycled view keeps its old contents, so every field is set again below.
            var itemView = (RacersListItemView)listView.GetRecycledItem(RecycleId);
            if (itemView == null)
            {
                itemView = UIRect.Create<RacersListItemView>(listView.transform);
                itemView.RecycleId = RecycleId;
            }

            // Row 0 is Black25, row 1 is clear, and so on, alternating down the list.
            itemView.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;
            
            itemView.SetData(data, powerUnit);
            return itemView;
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
            // Scrolled-out rows have no view and are skipped; they are filled by GetItem when they
            // return.
            var itemView = listView.GetVisibleItem(new ListViewPath(section, row)) as RacersListItemView;
            if (itemView == null)
            {
                return;
            }

            var data = Data[row];
            itemView.SetData(data, powerUnit);
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            // Every rider row is 80 units tall.
            return 80;
        }
    }
}
