/*
 * Feeds a one-section list view with online races from the public Data list, which callers replace
 * or edit. Each row is a recycled or new OnlineRaceListItemView filled by the private UpdateItem.
 * The selected race is highlighted in blue, and the other rows alternate their background. The
 * public UpdateItem refreshes one visible row in place, for example after the selection changes.
 */
using Sydenor.Backend.Event;
using System.Collections.Generic;
using Sydenor.Backend.OnlineRace;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public class OnlineRacesDataSource : IListViewDataSource
    {
        /// <summary>
        /// Recycle key shared by every row, so any row view can be reused for any race.
        /// </summary>
        private const string RecycleId = "OnlineRaceView";

        /// <summary>
        /// Row index maps straight to a list index; the controller assigns or edits this list.
        /// </summary>
        public List<EventData> Data = new List<EventData>();

        private readonly UnitSystem unitSystem;
        private readonly int loggedUserId;
        private readonly OnlineRacesDashboardViewController dashboardController;

        public OnlineRacesDataSource(int loggedUserId, OnlineRacesDashboardViewController dashboardController, UnitSystem unitSystem)
        {
            this.loggedUserId = loggedUserId;
            this.dashboardController = dashboardController;
            this.unitSystem = unitSystem;
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            // There are no headers, so nothing needs keeping; the header height is 0 to match.
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            var itemView = RecycleOrCreateItem<OnlineRaceListItemView>(listView, RecycleId);
            UpdateItem(itemView, row);
            return itemView;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            // Fixed height for every row.
            return 64;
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
            // Returns without effect if the list is already destroyed or the row is scrolled out
            // of view, since then there is no view to update.
            if (listView.IsDestroyed())
            {
                return;
            }
            var itemView = listView.GetVisibleItem(new ListViewPath(section, row)) as OnlineRaceListItemView;
            if (itemView == null)
            {
                return;
            }
            
            UpdateItem(itemView, row);
        }

        private void UpdateItem(OnlineRaceListItemView itemView, int row)
        {
            var data = Data[row];
            // The selection is compared by Id, so a fresh copy of the selected race still
            // highlights. With no selection the null-conditional gives null, and no row matches.
            if (dashboardController.SelectedRace?.Id == data.Id)
            {
                itemView.BackgroundColor = Colors.Blue;
                itemView.ProfileColor = Colors.DarkGray33;
            }
            else
            {
                itemView.ProfileColor = Colors.Gray33;
                // Unselected rows alternate, starting with row 0: Black25, clear, Black25, and so
                // on.
                itemView.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;
            }

            // Multi-lap races show the total distance, e.g. 3 laps of 10 gives 30; single races
            // show Distance alone.
            itemView.Set(data.Id, data.Name, data.OwnerName, data.IsUserRegistered(loggedUserId),
                data.RouteProfileUrl, data.IsExclusive, data.PasswordRequired, data.SmartTrainersOnly,
                data.IsMultiLap ? data.Laps * data.Distance : data.Distance,
                data.RacerIds.Count, data.IsMultiLap, data.StartTimeUtc, unitSystem);
        }

        private static TItemType RecycleOrCreateItem<TItemType>(UIListView listView, string recycleId)
            where TItemType : UIListViewItem
        {
            // Reuses a parked row view under this recycle id if the list has one; otherwise a new
            // view is created under the list.
            var itemView = (TItemType) listView.GetRecycledItem(recycleId);
            if (itemView != null)
            {
                return itemView;
            }

            itemView = UIRect.Create<TItemType>(listView.transform);
            // Tagging the new view lets the list park and hand it back later under the same id.
            itemView.RecycleId = recycleId;
            return itemView;
        }
    }
}
