/*
 * Feeds a UIListView with a single section of trainer features, one row per entry of Data and no
 * section header. Each row is a recycled TrainerView that shows the feature name, followed by its
 * selected value when one is set.
 */
using System.Collections.Generic;
using PeldaRia.UI;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Device.ClassicTrainers
{
    public class FeaturesListViewDataSource : IListViewDataSource
    {
        /// <summary>
        /// Read by both GetRowCount and GetItem; it must not shrink between the two calls, because
        /// GetItem indexes it by row.
        /// </summary>
        public List<TrainerFeature> Data = new List<TrainerFeature>();

        private const string RecycleId = "FeatureView";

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
            TrainerFeature feature = Data[row];
            // Reuses a view handed back by the list when one is available; a new view gets the
            // same RecycleId so that it can be recycled later.
            TrainerView featureView = (TrainerView)listView.GetRecycledItem(RecycleId);
            if (featureView == null)
            {
                featureView = UIRect.Create<TrainerView>(listView.transform);
                featureView.RecycleId = RecycleId;
            }

            featureView.SetTrainerName(string.IsNullOrEmpty(feature.SelectedValue) ? feature.FeatureName : $"{feature.FeatureName}: {feature.SelectedValue}");
            featureView.name = RecycleId + row;
            // A selected row is blue; other rows alternate, with row 0 Black25, row 1 clear and
            // row 2 Black25.
            featureView.BackgroundColor = listView.IsItemSelected(new ListViewPath(section, row)) ? Colors.Blue : row % 2 == 1 ? Colors.Clear : Colors.Black25;
            return featureView;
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
