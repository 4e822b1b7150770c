/*
 * Holds the paging state and list changes for one VirtualPartnersListView. Awake reads the unit
 * system and power unit from the user manager and finds the view. Pages are requested through
 * LoadPageAction, and arriving results go through AddItems. Add, remove and select operate on the
 * data source's Data and reload the view, and clicks come back out as
 * VirtualPartnerSelectionChanged.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Dashboard.VirtualPartners {
  public class VirtualPartnersListViewController : ViewController {

    #region Variables

    /// <summary>
    /// A page shorter than this marks the end of the results.
    /// </summary>
    public const int PageSize = 100;
    VirtualPartnersListView view;

    public List<VirtualPartnerData> Data {
      // Only valid after the list's Start has assigned a VirtualPartnersDataSource.
      get => ((VirtualPartnersDataSource)view.DataSource).Data;
      set => ((VirtualPartnersDataSource)view.DataSource).Data = value;
    }
    public System.Action<VirtualPartnerData> VirtualPartnerSelectionChanged { get; set; }
    public System.Action<int> LoadPageAction { get; set; }
    public UnitSystem UnitSystem { get; private set; }
    public PowerUnit PowerUnit { get; private set; }
    public bool IndicateSelected { get; set; }
    public bool UpdatedList { get; set; } = false;
    public int CurrentPage { get; set; } = 0;
    /// <summary>
    /// Starts at PageSize so the first LoadNextPage is allowed; the setter is public so the page
    /// loader can report each page's size.
    /// </summary>
    public int LastLoadedCount { get; set; } = PageSize;
    
    #endregion

    protected override void Awake() {
      base.Awake();
      var userManager = IoC.Get<IUserManager>();
      UnitSystem = userManager.GetUser().UnitSystem;
      PowerUnit = userManager.GetSettings().PowerUnit;
      view = GetComponent<VirtualPartnersListView>();
    }

    /// <summary>
    /// Example: with CurrentPage 0 and LastLoadedCount 100, page 0 is requested and CurrentPage
    /// becomes 1. If the last page held 37 items, nothing is requested.
    /// </summary>
    public void LoadNextPage() {
      if (LastLoadedCount < PageSize)
        return;

      LoadPageAction?.Invoke(CurrentPage);
      CurrentPage++;
    }

    public void ItemSelected(int section, int row) {
      var vp = Data[row];
      VirtualPartnerSelectionChanged?.Invoke(vp);
    }

    public void SetItemSelected(VirtualPartnerData vp, bool selected) {
      // SingleOrDefault throws when more than one entry shares an ActivityId, so ActivityIds in
      // Data must be unique.
      var data = Data.SingleOrDefault((v) => v.ActivityId == vp.ActivityId);
      if (data != null) {
        data.Selected = selected;
        view.ReloadData();
      }
    }

    public void RemoveItem(VirtualPartnerData virtualPartner) {
      // When nothing matches, Remove(null) returns false and the view is not reloaded.
      if (Data.Remove(Data.SingleOrDefault((vp) => vp.ActivityId == virtualPartner.ActivityId))) {
        view.ReloadData();
      }
    }

    public void AddItem(VirtualPartnerData virtualPartner) {
      Data.Add(virtualPartner);
      view.ReloadData();
    }

    public void AddItems(IEnumerable<VirtualPartnerData> virtualPartners, bool newSearch = false) {
      // Results can arrive after the view is destroyed; they are dropped.
      if (view.IsDestroyed())
        return;

      // A new search replaces the old results, and the next LoadNextPage then requests page 1, the
      // page after the one being added.
      if (Data.Count > 0 & newSearch) {
        Data.Clear();
        CurrentPage = 1;
      }
      Data.AddRange(virtualPartners);
      view.ReloadData();
      if (newSearch) {
        view.ScrollToTop(false);
      }
    }
  }
}
