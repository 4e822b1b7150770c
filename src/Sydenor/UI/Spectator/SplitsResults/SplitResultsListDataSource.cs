/*
 * Supplies rows for the split results list from the Data list. There is one section with no
 * header, and every row has the same height. Rows are drawn from the list's recycle pool when one
 * is available. Data[0] is treated as the leader, and every row's time gap is measured from it.
 */
using Sydenor.Backend.Route.Detail;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI.Spectator.SplitsResults
{
    public class SplitResultsListDataSource : IListViewDataSource
    {
        /// <summary>
        /// One shared id lets any released row be reused for any index.
        /// </summary>
        private const string RecycleId = "SplitResultListView";
        
        /// <summary>
        /// Rows in display order; callers fill this list and the first entry is the leader.
        /// </summary>
        public List<ResultWrapper> Data = new List<ResultWrapper>();

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            // No header view is supplied, which matches the zero header height.
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            // Reuses a pooled row if one exists; otherwise creates one and tags it so it can be
            // pooled later.
            var itemView = (SplitResultsListViewItem)listView.GetRecycledItem(RecycleId);

            if (itemView == null)
            {
                itemView = UIRect.Create<SplitResultsListViewItem>(listView.transform);
                itemView.RecycleId = RecycleId;
            }

            // Names the GameObject by row, e.g. "SplitResultsListViewItem#3".
            itemView.name = $"{nameof(SplitResultsListViewItem)}#{row}";

            UpdateItem(itemView, row);

            return itemView;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return SplitResultsListViewItem.ViewHeight;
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
            // Only rows currently on screen are refreshed; others get their data when GetItem
            // creates them.
            var itemView = listView.GetVisibleItem(new ListViewPath(section, row)) as SplitResultsListViewItem;

            if (itemView != null)
            {
                UpdateItem(itemView, row);
            }
        }

        void UpdateItem(SplitResultsListViewItem itemView, int row)
        {
            var wrappedResult = Data[row];
            // A row index exists only when Data is non-empty, so Data[0] is always present here.
            // Example: a leader at 3600 s and a row at 3612.5 s show a 12.5 s gap.
            var wrappedLeaderResult = Data[0];

            itemView.SetResult(wrappedResult.Position,
                wrappedResult.UserColor,
                wrappedResult.UserAvatarUrl,
                wrappedResult.NameLong,
                wrappedResult.CountryCode,
                wrappedResult.TeamName,
                wrappedResult.Time.TotalSeconds,
                wrappedLeaderResult.Time.TotalSeconds,
                wrappedResult.IsFollowedRider);
        }
    }
}
