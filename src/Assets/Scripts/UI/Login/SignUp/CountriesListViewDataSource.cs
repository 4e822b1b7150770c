/*
 * Supplies a single-section list view with one row per country in Data. Rows reuse recycled
 * CountryListViewItem views and are coloured by selection state or by alternating row parity.
 */
using MPCommon.Messages;
using Sydenor.UI.Common;
using PeldaRia.UI;
using PeldaRia.UI.ListView;



namespace Sydenor.UI.Login.SignUp
{
    public class CountriesListViewDataSource : IListViewDataSource
    {
        private const string RecycleId = "CountryView";

        /// <summary>
        /// Public and replaceable. Row count and row lookup both read this array, so assigning a
        /// different array changes what the list shows.
        /// </summary>
        public CountryIso3166[] Data = CountryIso3166.Countries;

        /// <summary>
        /// No section header: null with autoDestroy set, paired with a header height of zero.
        /// </summary>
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
            // Indexes Data by row alone, which works because GetSectionCount reports one section.
            string country = Data[row].Name;

            // Reuses a view tagged with RecycleId when the list has one, and otherwise creates one
            // and tags it so it can be recycled later.
            CountryListViewItem item = (CountryListViewItem)listView.GetRecycledItem(RecycleId);

            if (item == null)
            {
                item = UIRect.Create<CountryListViewItem>(listView.transform);
                item.RecycleId = RecycleId;
            }

            item.SetCountryName(country);
            item.name = "CountryListViewItem" + row;

            if (listView.IsItemSelected(new ListViewPath(section, row)))
            {
                item.BackgroundColor = Colors.Blue;
            }
            else
            {
                // Even rows get Black25 and odd rows are clear, so rows 0, 1, 2 come out Black25,
                // Clear, Black25.
                item.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;
            }

            return item;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            // Matches CountryListViewItem.ViewHeight, but is written separately here.
            return 45;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            return Data.Length;
        }

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        /// <summary>
        /// Intentionally empty; rows are fully configured in GetItem.
        /// </summary>
        public void UpdateItem(UIListView listView, int section, int row)
        {
        }
    }
}
