/*
 * Header above the available-partners list, holding a title, Name and Time sort buttons, ascending
 * and descending arrow buttons, and a search field with a button. Each click invokes the callback
 * the owner assigned (OrderTypeAction, OrderAction or SearchAction) and then moves the highlight
 * within its group, so one sort button and one order button stay highlighted. The starting
 * highlight of Time and Ascending is set without invoking any callback. Layout runs in two steps:
 * LayoutChildren places most children, and a coroutine places the arrow buttons at the end of the
 * frame.
 */
using System;
using Sydenor.UI.ChangeRoute.Filter;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.VirtualPartners {

  public class VirtualPartnersFilterView : UIView {

    #region Variables

    public UILabel Title { get; private set; }
    public FilterButton NameSortButton { get; private set; }
    public FilterButton TimeSortButton { get; private set; }
    public FilterButton AscendingButton { get; private set; }
    public FilterButton DescendingButton { get; private set; }
    public UIButton SearchButton { get; private set; }
    public UIInputField SearchInput { get; private set; }
    /// <summary>
    /// Edge length of the arrow buttons and the search button, 20x20.
    /// </summary>
    const int SortButtonsSize = 20;

    /// <summary>
    /// The callbacks are invoked with ?., so while they are unset a click only changes the
    /// highlight.
    /// </summary>
    public Action<VirtualPartnerOrderType> OrderTypeAction { get; set; }
    public Action<VirtualPartnerOrder> OrderAction { get; set; }
    public Action<string> SearchAction { get; set; }
    UIRect filter;
    UIRect sortButtons;
    /// <summary>
    /// Backing fields for the write-only SelectedOrder and SelectedSort properties below.
    /// </summary>
    FilterButton selectedOrder;
    FilterButton selectedSort;
    
    #endregion

    protected override void Initialize() {
      base.Initialize();
      BackgroundColor = Colors.Black;

      Title = LabelFactory.Create(transform, 25);

      filter = Create<UIRect>(transform);
      // Arranges the Name and Time buttons and the sortButtons container side by side.
      filter.AddComponent<HorizontalLayoutGroup>();
      NameSortButton = Create<FilterButton>(filter.transform);
      NameSortButton.SetLabel(I18n.Dashboard.Get("virtualPartnersFilterName"), 72);
      // Listeners run in the order added, so the owner receives the new sort type before the
      // highlight moves.
      NameSortButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(VirtualPartnerOrderType.Name));
      NameSortButton.OnClick.AddListener(() => SelectedSort = NameSortButton);

      TimeSortButton = Create<FilterButton>(filter.transform);
      TimeSortButton.SetLabel(I18n.Dashboard.Get("virtualPartnersFilterTime"), 72);
      TimeSortButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(VirtualPartnerOrderType.Time));
      TimeSortButton.OnClick.AddListener(() => SelectedSort = TimeSortButton);

      sortButtons = Create<UIRect>(filter.transform);

      AscendingButton = Create<FilterButton>(sortButtons.transform);
      AscendingButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
      AscendingButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/filter-up");
      AscendingButton.Image.Size = AscendingButton.Size;
      AscendingButton.OnClick.AddListener(() => OrderAction?.Invoke(VirtualPartnerOrder.Ascending));
      AscendingButton.OnClick.AddListener(() => SelectedOrder = AscendingButton);

      DescendingButton = Create<FilterButton>(sortButtons.transform);
      DescendingButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
      DescendingButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/filter-down");
      DescendingButton.Image.Size = DescendingButton.Size;
      DescendingButton.OnClick.AddListener(() => OrderAction?.Invoke(VirtualPartnerOrder.Descending));
      DescendingButton.OnClick.AddListener(() => SelectedOrder = DescendingButton);

      SearchInput = Factories.InputFieldFactory.Create(transform, InputFieldSize.Small, TextAnchor.MiddleLeft);
      // Enter triggers a search only when the event's flag is true.
      SearchInput.OnEnterPressed.AddListener((bool focused) => { if (focused) OnSearch(); });

      SearchButton = Create<UIButton>(transform);
      SearchButton.AddComponent<MouseOverPointer>();
      SearchButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
      SearchButton.Image.Size = SearchButton.Size;
      SearchButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/search");
      SearchButton.BackgroundColor = Colors.Clear;
      // Both Enter and this button go through OnSearch, which sends the field's current text.
      SearchButton.OnClick.AddListener(OnSearch);

      // The defaults are set through the setters rather than through OnClick, so the owner's
      // callbacks are not told about them.
      SelectedSort = TimeSortButton;
      SelectedOrder = AscendingButton;
    }

    #region Layout

    protected override void LayoutChildren() {
      base.LayoutChildren();
      Title.Layout(0.5f, 0, 0.5f, 0, 0, 5, 0, 0);

      // With the 447x85 size set by the screen, the filter row is 447 / 2 - 5 = 218.5 wide and
      // 42.5 high, and the search input is 173.5 wide.
      filter.Width = (Width / 2) - 5;
      filter.Height = Height / 2;
      filter.Layout(0, 1, 0, 1, 10, 0, 0, 5);

      SearchInput.Width = (Width / 2) - 50;
      SearchInput.Height = 30;
      SearchInput.Layout(1, 1, 1, 1, 0, 0, 10, 13);
      // The search button is placed 10 to the left of the input, and its Top is derived from the
      // input's Top and height.
      SearchButton.Right = SearchInput.Left - 10;
      SearchButton.Top = SearchInput.Top - SearchInput.Height / 2 + SearchButton.Height;

      // A new coroutine is started on every layout pass.
      StartCoroutine(LayoutInCoroutine());
    }

    System.Collections.IEnumerator LayoutInCoroutine() {
      yield return new WaitForEndOfFrame();

      // The two arrow buttons use offsets of 30 on opposite sides of the sortButtons center, which
      // puts one on each side of it.
      AscendingButton.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 2, 30, 0);
      DescendingButton.Layout(0.5f, 0.5f, 0.5f, 0.5f, 30, 2, 0, 0);
    }
    #endregion

    void OnSearch() {
      SearchAction?.Invoke(SearchInput.Text);
    }


    #region Filter methods

    /// <summary>
    /// Unhighlights the previous button and highlights the new one; the value must not be null,
    /// because SetSelected is called on it.
    /// </summary>
    FilterButton SelectedOrder {
      set {
        if (selectedOrder != null) selectedOrder.SetSelected(false);
        selectedOrder = value;
        selectedOrder.SetSelected(true);
      }
    }

    /// <summary>
    /// Works like SelectedOrder, for the Name and Time group.
    /// </summary>
    FilterButton SelectedSort {
      set {
        if (selectedSort != null) selectedSort.SetSelected(false);
        selectedSort = value;
        selectedSort.SetSelected(true);
      }
    }
    #endregion
  }

}
