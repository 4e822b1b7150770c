/*
 * Abstract two-column screen. The left column holds the available-partners filter header above its
 * list, and the right column holds a plain header above the selected-partners list, both under a
 * title view supplied by the subclass. Awake attaches a VirtualPartnersScreenController.
 * Initialize builds the children, then hands both lists' controllers and the filter's order, sort
 * and search callbacks to it, so that controller moves data between the lists. LayoutChildren
 * splits the screen at its horizontal center.
 */
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using Sydenor.UI.Common;

namespace Sydenor.UI.Dashboard.VirtualPartners {

  public abstract class VirtualPartnersScreenBase : ScreenWithBackground {

    #region Variables

    protected TitleViewBase titleView;
    protected VirtualPartnersListView availablePartnersList;
    protected VirtualPartnersFilterView availablePartnersFilter;
    protected VirtualPartnersListView selectedPartnersList;
    UIView selectedPartnersHeader;
    UILabel selectedPartnersTitle;
    UIWaitingIndicatorView waitingIndicator;

    public VirtualPartnersScreenController Controller { get; private set; }
    public string SearchInputValue => availablePartnersFilter.SearchInput.Text;

    #endregion
    /// <summary>
    /// Called from Initialize; each subclass decides the kind of title bar.
    /// </summary>
    protected abstract TitleViewBase CreateTitleView();

    protected override void Awake() {
      base.Awake();
      // Initialize later assigns both list controllers and the filter callbacks into this
      // controller.
      Controller = AddComponent<VirtualPartnersScreenController>();
    }

    public static VirtualPartnersScreenBase CreateScreen() {
      return CreateScreen<VirtualPartnersScreenBase, VirtualPartnersScreenDesktop, VirtualPartnersScreenMobile, VirtualPartnersScreenDesktop>();
    }

    #region UI

    protected override void Initialize() {
      base.Initialize();

      CloseOnEscape = true;

      titleView = CreateTitleView();
      titleView.SetTitle(I18n.Dashboard.Get("virtualPartnersTitle"));
      titleView.CloseButtonAction = Close;

      availablePartnersList = Create<VirtualPartnersListView>(transform);
      // The lists, filter and header share the 447 width so the columns line up. The headers and
      // lists use mirrored corner radii, so each header and its list form one rounded block.
      availablePartnersList.Size = new UnityEngine.Vector2(447, 536);
      availablePartnersList.CornerRadius = new Vector4(0, 0, 16, 16);
      availablePartnersList.MaskChildren = true;
      availablePartnersList.BackgroundColor = Colors.White25;
      // The screen controller reaches each list through that list's own controller.
      Controller.AvailableVirtualPartnersController = availablePartnersList.Controller;

      selectedPartnersList = Create<VirtualPartnersListView>(transform);
      selectedPartnersList.Size = new UnityEngine.Vector2(447, 536);
      selectedPartnersList.CornerRadius = new Vector4(0, 0, 16, 16);
      selectedPartnersList.MaskChildren = true;
      selectedPartnersList.BackgroundColor = Colors.White25;
      Controller.SelectedVirtualPartnersController = selectedPartnersList.Controller;

      availablePartnersFilter = Create<VirtualPartnersFilterView>(transform);
      availablePartnersFilter.Title.Text = I18n.Dashboard.Get("virtualPartnersAvailableTitle");
      availablePartnersFilter.Title.TrimSize();
      availablePartnersFilter.Size = new UnityEngine.Vector2(447, 85);
      availablePartnersFilter.CornerRadius = new Vector4(16, 16, 0, 0);
      availablePartnersFilter.OrderAction = Controller.SetOrder;
      availablePartnersFilter.OrderTypeAction = Controller.SetOrderType;
      availablePartnersFilter.SearchAction = Controller.Search;

      selectedPartnersHeader = Create<UIView>(transform);
      selectedPartnersHeader.BackgroundColor = Colors.Black;
      selectedPartnersHeader.CornerRadius = new Vector4(16, 16, 0, 0);
      selectedPartnersHeader.Size = new UnityEngine.Vector2(447, 85);
      selectedPartnersTitle = LabelFactory.Create(selectedPartnersHeader.transform, 25);
      selectedPartnersTitle.Text = I18n.Dashboard.Get("virtualPartnersSelectedTitle");
      selectedPartnersTitle.TrimSize();
      selectedPartnersTitle.Color = Colors.White;

      waitingIndicator = Create<UIWaitingIndicatorView>(transform);
      // Only the available list is covered by the waiting indicator.
      waitingIndicator.SetTarget(availablePartnersList);
    }

    public void SetWaitingIndicator(bool show) {
      if (show) {
        waitingIndicator.Show();
      } else {
        waitingIndicator.Hide();
      }
    }

    protected override void LayoutChildren() {
      base.LayoutChildren();
      titleView.Width = Width;

      // With Width 1280, the left column's Right is 630 and the right column's Left is 650.
      availablePartnersFilter.Right = Width * 0.5f - 10;
      availablePartnersFilter.Top = titleView.GetHeight();

      availablePartnersList.Right = Width * 0.5f - 10;
      availablePartnersList.Top = availablePartnersFilter.Top + availablePartnersFilter.Height;
      // Each list fills down to 50 above the bottom. For example, with Height 720 and a title
      // height of 60, the list's Top is 60 + 85 = 145 and its height is 720 - 145 - 50 = 525.
      availablePartnersList.Height = Height - availablePartnersList.Top - 50;

      selectedPartnersHeader.Left = Width * 0.5f + 10;
      selectedPartnersHeader.Top = titleView.GetHeight();

      selectedPartnersList.Left = Width * 0.5f + 10;
      selectedPartnersList.Top = selectedPartnersHeader.Top + selectedPartnersHeader.Height;
      selectedPartnersList.Height = Height - selectedPartnersList.Top - 50;

      // Centers the title inside the selected-partners header.
      selectedPartnersTitle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
    }

    #endregion
  }
}
