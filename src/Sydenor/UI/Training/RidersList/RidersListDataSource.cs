/*
 * Supplies the riders list with one section, no header, one row per entry in Data, each ViewHeight
 * tall. GetItem reuses a recycled row or creates a cycling or running row by sport profile, then
 * fills it from Data. Data must be ordered with the leader first, because gaps and the leader flag
 * come from Data[0] and row 0. The rank shown comes from the view's GetRiderRank.
 */
using Sydenor.Backend.User.Settings;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Units;
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI.Training.RidersList
{
    public class RidersListDataSource : IListViewDataSource
    {
        /// <summary>
        /// All rows share one recycle id, so a recycled row is cast to the base type and then used
        /// as the current profile's row type.
        /// </summary>
        private const string RecycleId = "RiderView";

        private readonly UnitSystem unitSystem;
        private readonly SportProfile currentSportProfile;
        private readonly RidersListView view;

        public bool OnlineRace { get; set; }

        /// <summary>
        /// Index 0 must hold the leader; GetRowCount reports its length.
        /// </summary>
        public List<RiderWrapper> Data = new List<RiderWrapper>();

        public RidersListDataSource(UnitSystem unitSystem, SportProfile currentSportProfile, RidersListView view)
        {
            this.unitSystem = unitSystem;
            this.currentSportProfile = currentSportProfile;
            this.view = view;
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
            RiderListViewItemBase item = (RiderListViewItemBase)listView.GetRecycledItem(RecycleId);
            if (item == null)
            {
                // Any profile other than Cycling gets a running row.
                if (currentSportProfile == SportProfile.Cycling)
                {
                    item = UIView.Create<RiderListViewItemCycling>(listView.transform);
                }
                else
                {
                    item = UIView.Create<RiderListViewItemRunning>(listView.transform);
                }
            }

            UpdateItem(item, row);

            return item;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return RiderListViewItemBase.ViewHeight;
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
            // Only refreshes a row that is currently visible; other rows are filled when GetItem
            // creates or recycles them.
            var riderView = listView.GetVisibleItem(new ListViewPath(section, row)) as RiderListViewItemBase;
            if (riderView != null)
            {
                UpdateItem(riderView, row);
            }
        }

        /// <summary>
        /// Reads Data[0] as the leader, so Data must be non-empty whenever a row is filled.
        /// </summary>
        private void UpdateItem(RiderListViewItemBase itemView, int row)
        {
            var item = Data[row];
            var leader = Data[0];
            // The rank can differ from row + 1, since it comes from the view's rank function and
            // gender filter.
            var order = view.GetRiderRank(item.RiderId, item.UserId);

            // Example: rank 3 names the object "RiderListViewItemBase#3".
            itemView.name = string.Format("{0}#{1}", nameof(RiderListViewItemBase), order);

            // W/kg is Power / Weight, or double.MinValue when power is unknown. isLeader is row ==
            // 0 rather than IsLeader. The followed check needs FollowedRiderId >= 0, so the
            // default -1 highlights no one. Scale falls back to 1 without a scale function. For
            // profiles other than Cycling and Running the row is left unchanged.
            if (currentSportProfile == SportProfile.Cycling)
            {
                (itemView as RiderListViewItemCycling).SetRider(
                    order,
                    unitSystem,
                    item.AvatarUrl,
                    item.UserColor,
                    item.NameLong,
                    item.CountryCode,
                    item.TeamName,
                    item.Power > double.MinValue ? item.Power / item.Weight : double.MinValue,
                    item.Speed,
                    row == 0,
                    leader.RouteDistance,
                    item.RouteDistance,
                    leader.FinishTime,
                    item.FinishTime,
                    view.FollowedRiderId >= 0 && item.RiderId == view.FollowedRiderId,
                    OnlineRace,
                    view.GetScreenScaleFunc?.Invoke() ?? 1f);
            }
            else if (currentSportProfile == SportProfile.Running)
            {
                (itemView as RiderListViewItemRunning).SetRider(
                     order,
                     unitSystem,
                     item.AvatarUrl,
                     item.UserColor,
                     item.NameLong,
                     item.CountryCode,
                     item.TeamName,
                     item.Speed,
                     row == 0,
                     leader.RouteDistance,
                     item.RouteDistance,
                     leader.FinishTime,
                     item.FinishTime,
                     view.FollowedRiderId >= 0 && item.RiderId == view.FollowedRiderId,
                     OnlineRace,
                     view.GetScreenScaleFunc?.Invoke() ?? 1f);
            }
        }
    }
}
