/*
 * Supplies a single-section list with no headers whose rows are TrainerView items, one per string
 * in Data, each 45 high. Rows are reused through the list's recycle pool under one id, and a new
 * view is created only when none is available.
 */
using System.Collections.Generic;
using PeldaRia.UI;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Device.ClassicTrainers
{
    public class TrainersListViewDataSource : IListViewDataSource
    {
        public List<string> Data = new List<string>();

        private const string RecycleId = "TrainerView";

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
            string trainer = Data[row];
            TrainerView trainerView = (TrainerView)listView.GetRecycledItem(RecycleId);
            if (trainerView == null)
            {
                trainerView = UIRect.Create<TrainerView>(listView.transform);
                trainerView.RecycleId = RecycleId;
            }

            trainerView.SetTrainerName(trainer);
            // Renames the object for its row, e.g. row 3 becomes "TrainerView3".
            trainerView.name = RecycleId + row;

            // Background is set on every call because a recycled view keeps the color of its last
            // row. Selected rows are blue; others alternate, with even rows such as row 0 at
            // Black25 and odd rows clear.
            if (listView.IsItemSelected(new ListViewPath(section, row)))
            {
                trainerView.BackgroundColor = Colors.Blue;
            }
            else
            {
                trainerView.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;
            }
            return trainerView;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return TrainerView.ViewHeight;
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
        }
    }
}
