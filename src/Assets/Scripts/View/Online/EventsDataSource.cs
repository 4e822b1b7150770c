/*
 * Feeds a UIListView a single section with no header, holding one 64-unit row per entry in Data.
 * Rows are EventListItemView instances taken from the list's recycle pool under one shared id, or
 * created when the pool has none. A row's colors depend on the dashboard controller's
 * SelectedEvent, so visible rows must be updated again for a selection change to show.
 */
using System.Collections.Generic;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Units;
using Sydenor.UI.Common;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.Backend.Event;

namespace Sydenor.UI.Dashboard.Event
{
    public class EventsDataSource : IListViewDataSource
    {
        /// <summary>
        /// Every row uses the same recycle id, so any recycled row can be reused for any event.
        /// </summary>
        private const string RecycleId = "OnlineRaceView";

        private readonly UnitSystem unitSystem;
        private readonly int loggedUserId;
        
        /// <summary>
        /// Row indexes point directly into this list. OnlineRacesListViewController reloads the
        /// view each time it assigns this field.
        /// </summary>
        public List<EventData> Data = new List<EventData>();

        private readonly EventsDashboardViewController dashboardController;

        public EventsDataSource(int loggedUserId, EventsDashboardViewController dashboardController, UnitSystem unitSystem)
        {
            this.loggedUserId = loggedUserId;
            this.dashboardController = dashboardController;
            this.unitSystem = unitSystem;
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            // Returning null with autoDestroy set means the section has no header, matching the
            // zero header height.
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            var item = RecycleOrCreateItem<EventListItemView>(listView, RecycleId);
            UpdateItem(item, row);
            return item;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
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

        /// <summary>
        /// Redraws an on-screen row in place. It returns without doing anything if the list is
        /// destroyed or the row is not currently visible as an EventListItemView.
        /// </summary>
        public void UpdateItem(UIListView listView, int section, int row)
        {
            if (listView.IsDestroyed()) {
                return;
            }
            var item = listView.GetVisibleItem(new ListViewPath(section, row)) as EventListItemView;
            if (item == null) {
                return;
            }

            UpdateItem(item, row);
        }

        private void UpdateItem(EventListItemView itemView, int row)
        {
            var raceEvent = Data[row];
            // The selected event is drawn blue with a darker profile color. Other rows alternate,
            // so rows 0 and 2 get Black25 while rows 1 and 3 are clear.
            if (dashboardController.SelectedEvent?.Id == raceEvent.Id) {
                itemView.BackgroundColor = Colors.Blue;
                itemView.ProfileColor = Colors.DarkGray33;
            } else {
                itemView.ProfileColor = Colors.Gray33;
                itemView.BackgroundColor = (row % 2 == 1) ? Colors.Clear : Colors.Black25;
            }
            // The distance passed is the total for the race: a multi-lap event of 3 laps of 10
            // gives 30, otherwise it is just Distance. The racer count is the size of RacerIds.
            itemView.Set(raceEvent.Id, raceEvent.Name, raceEvent.OwnerName, raceEvent.IsUserRegistered(loggedUserId), raceEvent.RouteProfileUrl, raceEvent.IsExclusive, raceEvent.Type, raceEvent.PasswordRequired, raceEvent.SmartTrainersOnly, raceEvent.IsMultiLap ? raceEvent.Laps * raceEvent.Distance : raceEvent.Distance, raceEvent.RacerIds.Count, raceEvent.IsMultiLap, raceEvent.StartTimeUtc, unitSystem);
        }

        private static TItemType RecycleOrCreateItem<TItemType>(UIListView listView, string recycleId) where TItemType : UIListViewItem
        {
            // The direct cast assumes every item pooled under this id is a TItemType; any other
            // type throws InvalidCastException. New items are tagged with the id so they return to
            // the same pool.
            var item = (TItemType) listView.GetRecycledItem(recycleId);
            if (item != null) {
                return item;
            }

            item = UIRect.Create<TItemType>(listView.transform);
            item.RecycleId = recycleId;
            return item;
        }
    }
}
