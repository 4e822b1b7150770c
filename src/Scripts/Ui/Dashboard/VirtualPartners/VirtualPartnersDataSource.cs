/*
 * Supplies rows to a VirtualPartnersListView: a single section with no header, one
 * VirtualPartnerView per entry in Data, all the same height. The unit system, the power unit and
 * whether selected entries are highlighted are fixed at construction. Data is replaced or changed
 * by VirtualPartnersListViewController, which then asks the view to reload.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.User.Settings;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Dashboard.VirtualPartners {

  public class VirtualPartnersDataSource : IListViewDataSource {

    #region Variables

    /// <summary>
    /// Key under which rows are handed back to the list and later fetched again with
    /// GetRecycledItem.
    /// </summary>
    const string RecycleId = "VirtualPartnerView";
    UnitSystem unitSystem;
    PowerUnit powerUnit;
    /// <summary>
    /// When false, selected entries are drawn with the plain stripe colors.
    /// </summary>
    bool indicateSelected;

    public List<VirtualPartnerData> Data = new List<VirtualPartnerData>();

    #endregion

    public VirtualPartnersDataSource(UnitSystem unitSystem, PowerUnit powerUnit, bool indicateSelected) {
      this.unitSystem = unitSystem;
      this.powerUnit = powerUnit;
      this.indicateSelected = indicateSelected;
    }

    #region IListViewDataSource

    public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy) {
      autoDestroy = true;
      return null;
    }

    public float GetHeaderHeight(UIListView listView, int section) {
      return 0;
    }

    /// <summary>
    /// The section is ignored, and row indexes Data directly, so row must be below Data.Count, the
    /// value GetRowCount reports.
    /// </summary>
    public UIListViewItem GetItem(UIListView listView, int section, int row) {
      var vp = Data[row];
      
      // The cast holds because the only items stored under this key are the VirtualPartnerViews
      // created below.
      var item = (VirtualPartnerView)listView.GetRecycledItem(RecycleId);
      if (item == null) {
        item = UIRect.Create<VirtualPartnerView>(listView.transform);
        item.RecycleId = RecycleId;
      }

      // Rows alternate colors: odd rows use Blue if selected and Clear otherwise, even rows use
      // Blue25 or Black25. For example, selected row 3 is Blue and unselected row 4 is Black25.
      if (vp.Selected && indicateSelected) {
        item.BackgroundColor = row % 2 == 1 ? Colors.Blue : Colors.Blue25;
      } else {
        item.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;
      }
      item.SetName(vp.UserName);
      item.SetAvatar(vp.UserAvatarUrl);
      item.SetCareerLevel(vp.UserCareerLevelName);
      item.SetTime(vp.Duration.TotalSeconds);
      item.SetDeviceName(vp.DeviceName);
      // Any power unit other than WattPerKg shows the user's FTP instead of the average power per
      // kilogram.
      if (powerUnit == PowerUnit.WattPerKg) {
        item.SetPower(vp.AveragePowerPerKg);
      } else {
        item.SetFtp(vp.UserFtp);
      }
      item.SetSpeed(vp.AverageSpeed, unitSystem);
      return item;
    }

    public float GetItemHeight(UIListView listView, int section, int row) {
      return VirtualPartnerView.ViewHeight;
    }

    public int GetRowCount(UIListView listView, int section) {
      return Data.Count;
    }

    public int GetSectionCount(UIListView listView) {
      return 1;
    }

    /// <summary>
    /// Does nothing; a row receives all its content in GetItem.
    /// </summary>
    public void UpdateItem(UIListView listView, int section, int row) {
    }

    #endregion

  }

}
