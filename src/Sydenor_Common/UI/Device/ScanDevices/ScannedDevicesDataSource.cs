/*
 * Supplies the scan list with a single section, one row per DeviceInfo in the public Data list
 * that ScanListViewController fills and edits. GetItem builds or reuses a row and sets only what
 * is fixed per device: its interface icon and the source-type icon. UpdateItem fills in the name,
 * manufacturer, signal strength and selection state, and only for rows currently on screen.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Device;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Device
{
    public class ScannedDevicesDataSource : IListViewDataSource
    {
        private const string RecycleId = "ScannedDeviceItemView";

        private readonly DeviceSourceType type;
        private readonly IDeviceAdapter mainDeviceAdapter;

        public readonly IList<DeviceInfo> Data = new List<DeviceInfo>();

        public ScannedDevicesDataSource(DeviceSourceType type)
        {
            this.type = type;
            // On every row update, the signal strength is read from this adapter using the
            // device's address.
            mainDeviceAdapter = IoC.Get<MainDeviceAdapter>();
        }

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            return Data.Count;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            var info = Data[row];
            // Rows are reused by recycle id. A new row is created only when none is free, and it
            // is tagged with the id so it can be reused later.
            var item = (ScannedDeviceItemView) listView.GetRecycledItem(RecycleId);
            if (item == null)
            {
                item = UIRect.Create<ScannedDeviceItemView>(listView.transform);
                item.RecycleId = RecycleId;
            }

            item.name = $"ScannedDeviceItemView[{row}]";
            item.SetInterface(info);
            item.SetSourceType(type);

            return item;
        }

        public void UpdateItem(UIListView listView, int section, int row)
        {
            // Rows that aren't visible, or aren't ScannedDeviceItemView, are left untouched.
            if ((listView.GetVisibleItem(new ListViewPath(section, row)) as ScannedDeviceItemView) is not { } item) return;

            var info = Data[row];
            item.SetName(info.Name);
            item.SetManufacturer(info.Manufacturer);
            item.SetSignalStrength(mainDeviceAdapter.SignalStrength(info.Address));
            item.SetSelected(listView.IsItemSelected(new ListViewPath(section, row)));
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            // Every row is 99 high, which matches the text positions of 36 and 65 in
            // ScannedDeviceItemView.
            return 99;
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            // No section header: null is returned and the header height is zero.
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0;
        }
    }
}
