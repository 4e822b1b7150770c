/*
 * Scrollable list of virtual partners that requests another page when scrolled to the bottom.
 * Awake attaches a VirtualPartnersListViewController, Start builds the data source from that
 * controller's settings and requests the first page, and Update watches the scroll position to
 * request later pages. Item selection is forwarded to the controller and unsubscribed in
 * OnDestroy.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI.ListView;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Dashboard.VirtualPartners {
  public class VirtualPartnersListView : UIListView {

    #region Variables

    public VirtualPartnersListViewController Controller { get; private set; }
    /// <summary>
    /// Starts true, so no page is requested until the list has been scrolled above the bottom once.
    /// It is armed again only after leaving the bottom, so resting at the bottom requests a single
    /// page.
    /// </summary>
    bool endOfListTriggered = true;

    #endregion

    protected override void Awake() {
      base.Awake();
      Controller = AddComponent<VirtualPartnersListViewController>();
    }

    #region UIListView

    protected override void Start() {
      base.Start();
      // The settings are read once, so a later change to Controller.IndicateSelected does not
      // reach this data source.
      DataSource = new VirtualPartnersDataSource(Controller.UnitSystem, Controller.PowerUnit, Controller.IndicateSelected);
      Controller.LoadNextPage();
    }

    protected override void Update() {
      base.Update();
      // No paging happens until the controller's UpdatedList is true.
      if (!Controller.UpdatedList)
        return;

      // In a Unity ScrollRect, a normalized y of 0 is the bottom of the content.
      if (ScrollRectComponent.normalizedPosition.y < float.Epsilon && !endOfListTriggered) {
        Controller.LoadNextPage();
        endOfListTriggered = true;
      } else if (ScrollRectComponent.normalizedPosition.y > float.Epsilon && endOfListTriggered) {
        endOfListTriggered = false;
      }
    }

    protected override void Initialize() {
      base.Initialize();
      OnItemSelected.AddListener(Controller.ItemSelected);
      SetScrollbarThickness(6);
      ScrollViewFactory.SetStyle(this);
    }

    protected override void OnDestroy() {
      OnItemSelected.RemoveListener(Controller.ItemSelected);
    }

    #endregion

  }

}
