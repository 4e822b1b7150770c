/*
 * Shows scanned devices in a list with a waiting overlay. Awake attaches the controller, and
 * Initialize sends visible-item changes and row selection to it. SetSourceType installs the single
 * data source the view keeps, and LayoutChildren sizes the overlay by whether any device is
 * listed.
 */
using Sydenor.UI.Common;
using PeldaRia.UI;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Device
{
    public class ScanListView : UIListView
    {
        public ScanListViewController Controller { get; private set; }
        public UIRect scanProgressOverlay;
        public UIWaitingIndicatorView scanProgressIndicator;
        private DeviceSourceType type;

        protected override void Awake()
        {
            base.Awake();
            Controller = this.AddComponent<ScanListViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            OnVisibleItemsChanged.AddListener(UpdateVisibleItems);
            OnItemSelected.AddListener(Controller.ItemSelected);

            ListViewFactory.SetStyle(this);

            scanProgressOverlay = Create<UIRect>(transform);
            scanProgressIndicator = Create<UIWaitingIndicatorView>(scanProgressOverlay.transform);
            scanProgressIndicator.SetTarget(scanProgressOverlay);
            scanProgressIndicator.Show();
        }

        protected override void OnDestroy()
        {
            OnVisibleItemsChanged.RemoveListener(UpdateVisibleItems);
            OnItemSelected.RemoveListener(Controller.ItemSelected);
        }

        public void SetSourceType(DeviceSourceType value)
        {
            type = value;

            // A second call throws, so the data source and its device list are created only once
            // per view.
            if (DataSource != null)
                throw new System.InvalidOperationException("DeviceSourceType can be set just once");

            DataSource = new ScannedDevicesDataSource(type);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var source = DataSource as ScannedDevicesDataSource;
            // When devices are listed, the overlay becomes a 30-high strip across the full width,
            // anchored at 1 on the vertical axis. With no entries, or with no data source yet (the
            // null-conditional makes the test false), it takes the list's whole size and is
            // centred.
            if (source?.Data.Count > 0)
            {
                scanProgressOverlay.Width = Width;
                scanProgressOverlay.Height = 30;
                scanProgressOverlay.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);
            }
            else
            {
                scanProgressOverlay.Size = Size;
                scanProgressOverlay.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }
            
            // Asks the indicator to lay itself out again against the resized overlay.
            scanProgressIndicator.NeedsLayoutChildren = true;
        }
    }
}
