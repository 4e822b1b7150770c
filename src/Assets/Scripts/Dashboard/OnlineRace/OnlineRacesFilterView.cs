/*
 * Shows the sort and search bar for the online-race list. There are two sort-field buttons (start
 * time, length), two direction buttons (ascending, descending) and a search field with a button.
 * Each sort click does two things: it reports the choice through OrderTypeAction or OrderAction,
 * then moves the highlight within its own pair. As a result, one field button and one direction
 * button are always shown selected. Typing, pressing Enter in the field, or clicking the search
 * button all pass the current text to SearchAction. The actions are settable properties, so they
 * may be null until assigned and are invoked with ?.
 */
using System;
using Sydenor.UI.ChangeRoute.Filter;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public class OnlineRacesFilterView : UIView
    {
        /// <summary>
        /// Used as the height of every sort button and the side of the square direction and search
        /// buttons.
        /// </summary>
        private const int SortButtonsSize = 20;
        
        public FilterButton StartSortButton { get; private set; }
        public FilterButton LengthSortButton { get; private set; }
        public FilterButton AscendingButton { get; private set; }
        public FilterButton DescendingButton { get; private set; }
        public UIButton SearchButton { get; private set; }
        public UIInputField SearchInput { get; private set; }
        /// <summary>
        /// Receives the chosen sort field; it is assigned by whoever owns this view.
        /// </summary>
        public Action<OnlineRaceOrderType> OrderTypeAction { get; set; }
        public Action<OnlineRaceOrder> OrderAction { get; set; }
        public Action<string> SearchAction { get; set; }

        private FilterButton selectedOrderTypeButton;
        /// <summary>
        /// A set-only property: it clears the old field button's highlight and highlights the new
        /// one. The value must be non-null, because SetSelected is called on it.
        /// </summary>
        private FilterButton SelectedOrderType
        {
            set
            {
                if (selectedOrderTypeButton != null)
                {
                    selectedOrderTypeButton.SetSelected(false);
                }

                selectedOrderTypeButton = value;
                selectedOrderTypeButton.SetSelected(true);
            }
        }

        private FilterButton selectedOrderButton;
        /// <summary>
        /// Works the same way as SelectedOrderType, but for the ascending and descending pair,
        /// which is kept separate from the field pair.
        /// </summary>
        private FilterButton SelectedOrder
        {
            set
            {
                if (selectedOrderButton != null)
                {
                    selectedOrderButton.SetSelected(false);
                }
                
                selectedOrderButton = value;
                selectedOrderButton.SetSelected(true);
            }
        }
        
        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Black;

            StartSortButton = Create<FilterButton>(transform, "StartSortButton");
            StartSortButton.SetLabel(I18n.Dashboard.Get("startFilterLabel"));
            // The listener that reports the choice is added before the one that moves the
            // highlight, so the callback runs first.
            StartSortButton.OnClick.AddListener(() =>
            {
                OrderTypeAction?.Invoke(OnlineRaceOrderType.StartTime);
            });
            StartSortButton.OnClick.AddListener(() =>
            {
                SelectedOrderType = StartSortButton;
            });
            StartSortButton.Height = SortButtonsSize;

            LengthSortButton = Create<FilterButton>(transform, "LengthSortButton");
            LengthSortButton.SetLabel(I18n.Dashboard.Get("lengthFilterLabel"));
            LengthSortButton.OnClick.AddListener(() =>
            {
                OrderTypeAction?.Invoke(OnlineRaceOrderType.RaceLength);
            });
            LengthSortButton.OnClick.AddListener(() =>
            {
                SelectedOrderType = LengthSortButton;
            });
            LengthSortButton.Height = SortButtonsSize;
            
            AscendingButton = Create<FilterButton>(transform, "AscendingButton");
            // The icon takes the button's full 20×20 area.
            AscendingButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
            AscendingButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/filter-up");
            AscendingButton.Image.Size = AscendingButton.Size;
            AscendingButton.OnClick.AddListener(() =>
            {
                OrderAction?.Invoke(OnlineRaceOrder.Ascending);
            });
            AscendingButton.OnClick.AddListener(() =>
            {
                SelectedOrder = AscendingButton;
            });
            // Reassigns the same 20 height that the Size above already set.
            AscendingButton.Height = SortButtonsSize;
            
            DescendingButton = Create<FilterButton>(transform, "DescendingButton");
            DescendingButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
            DescendingButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/filter-down");
            DescendingButton.Image.Size = DescendingButton.Size;
            DescendingButton.OnClick.AddListener(() =>
            {
                OrderAction?.Invoke(OnlineRaceOrder.Descending);
            });
            DescendingButton.OnClick.AddListener(() =>
            {
                SelectedOrder = DescendingButton;
            });
            DescendingButton.Height = SortButtonsSize;
            
            SearchInput = InputFieldFactory.Create(transform, InputFieldSize.Small, TextAnchor.MiddleLeft);
            // Searches on Enter only when the listener's boolean argument is true.
            SearchInput.OnEnterPressed.AddListener(focused =>
            {
                if (focused)
                {
                    Search();
                }
            });
            // Also searches on every edit, so the list filters while the user types.
            SearchInput.OnValueChanged.AddListener(_ => Search());
            SearchButton = Create<UIButton>(transform, "SearchButton");
            // Adds a MouseOverPointer component to the search button.
            SearchButton.AddComponent<MouseOverPointer>();
            SearchButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
            SearchButton.Image.Size = SearchButton.Size;
            SearchButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/search");
            SearchButton.BackgroundColor = Colors.Clear;
            SearchButton.OnClick.AddListener(Search);


            // These run after all buttons exist, so the view opens showing start time and
            // ascending selected. The setters only highlight; they do not invoke the actions.
            SelectedOrderType = StartSortButton;
            SelectedOrder = AscendingButton;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Each field button takes 17% of the bar, e.g. 102 units of a 600-wide bar.
            StartSortButton.Width = Width * 0.17f;
            LengthSortButton.Width = Width * 0.17f;

            SearchButton.CornerRadius = Vector4.one * SearchButton.Height * 0.5f;
            
            StartSortButton.Layout(HorizontalPosition.Left, VerticalPosition.Middle, HorizontalPosition.Left, VerticalPosition.Middle, 5, 0, 0, 0);
            // The offsets chain from the previous button's width and position, so the widths must
            // be set first and the buttons laid out in this order.
            LengthSortButton.Layout(HorizontalPosition.Left, VerticalPosition.Middle, HorizontalPosition.Left, VerticalPosition.Middle, StartSortButton.Width, 0, 0, 0);
            AscendingButton.Layout(HorizontalPosition.Left, VerticalPosition.Middle, HorizontalPosition.Left, VerticalPosition.Middle, LengthSortButton.Left + LengthSortButton.Width, 0, 0, 0);
            DescendingButton.Layout(HorizontalPosition.Left, VerticalPosition.Middle, HorizontalPosition.Left, VerticalPosition.Middle, AscendingButton.Left + AscendingButton.Width + 10, 0, 0, 0);
            // Nudges the direction icons down 2 units after layout.
            AscendingButton.Top += 2;
            DescendingButton.Top += 2;

            // The field takes half the bar minus 50, e.g. 250 of 600, and sits 10 in from the
            // right edge.
            SearchInput.Width = (Width / 2) - 50;
            SearchInput.Height = 30;
            SearchInput.Layout(HorizontalPosition.Right, VerticalPosition.Middle, HorizontalPosition.Right, VerticalPosition.Middle, 0, 0, 10, 0);
            // The offset of 17 plus the field's width places the search button just left of the
            // field, so the field must be sized first.
            SearchButton.Layout(HorizontalPosition.Right, VerticalPosition.Middle, HorizontalPosition.Right, VerticalPosition.Middle, 0, 0, 17 + SearchInput.Width, 0);
        }

        private void Search()
        {
            // Sends the raw field text as it is, including an empty string.
            SearchAction?.Invoke(SearchInput.Text);
        }
    }
}
