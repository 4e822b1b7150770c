/*
 * Filter bar for the events list with two sort-key buttons (start time, length), two direction
 * buttons (ascending, descending) and a search field with its button. A click invokes the matching
 * callback and marks that button selected, so one key and one direction are highlighted at a time,
 * starting with start time and ascending. The search text goes to SearchAction on every edit, on
 * Enter and on the search button. The callbacks are read when an event fires, so they can be set
 * at any time, and a null callback is skipped.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.ChangeRoute.Filter;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.Map;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Sydenor.Backend;
using Sydenor.Backend.Event;

namespace Sydenor.UI.Dashboard.Event
{
	public class OnlineRacesFilterView : UIView
	{
		public FilterButton StartSortButton { get; private set; }
		public FilterButton LengthSortButton { get; private set; }
		public FilterButton AscendingButton { get; private set; }
		public FilterButton DescendingButton { get; private set; }
		
		public UIButton SearchButton { get; private set; }
		public UIInputField SearchInput { get; private set; }
		
		public Action<EventOrderType> OrderTypeAction { get; set; }
		public Action<EventOrder> OrderAction { get; set; }
		public Action<string> SearchAction { get; set; }

		private FilterButton selectedOrderTypeButton;
		/// <summary>
		/// Clears the highlight on the previous button before highlighting the new one. Choosing
		/// the same button again clears and then sets the same highlight.
		/// </summary>
		private FilterButton SelectedOrderType
		{
			set
			{
				if (selectedOrderTypeButton != null) {
					selectedOrderTypeButton.SetSelected(false);
				}
				selectedOrderTypeButton = value;
				selectedOrderTypeButton.SetSelected(true);
			}
		}
		
		private FilterButton selectedOrderButton;
		private FilterButton SelectedOrder
		{
			set
			{
				if (selectedOrderButton != null) {
					selectedOrderButton.SetSelected(false);
				}
				selectedOrderButton = value;
				selectedOrderButton.SetSelected(true);
			}
		}

		/// <summary>
		/// Height of all four sort buttons, and the side length of the square direction buttons.
		/// </summary>
		private const int SortButtonsSize = 20;
		
		protected override void Initialize()
		{
			base.Initialize();
			BackgroundColor = Colors.Black;

			StartSortButton = UIRect.Create<FilterButton>(transform, "StartSortButton");
			StartSortButton.SetLabel(I18n.Dashboard.Get("startFilterLabel"), 72f);
			// Each button has two listeners: one reports the choice and one moves the highlight.
			StartSortButton.OnClick.AddListener(() => { OrderTypeAction?.Invoke(EventOrderType.StartTime); });
			StartSortButton.OnClick.AddListener(() => { SelectedOrderType = StartSortButton; });
			StartSortButton.Height = SortButtonsSize;
			
			LengthSortButton = UIRect.Create<FilterButton>(transform, "LengthSortButton");
			LengthSortButton.SetLabel(I18n.Dashboard.Get("lengthFilterLabel"), 72f);
			LengthSortButton.OnClick.AddListener(() => { OrderTypeAction?.Invoke(EventOrderType.RaceLength); });
			LengthSortButton.OnClick.AddListener(() => { SelectedOrderType = LengthSortButton; });
			LengthSortButton.Height = SortButtonsSize;
			
			AscendingButton = UIRect.Create<FilterButton>(transform, "AscendingButton");
			AscendingButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
			AscendingButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/filter-up");
			AscendingButton.Image.Size = AscendingButton.Size;
			AscendingButton.OnClick.AddListener(() => { OrderAction?.Invoke(EventOrder.Ascending); });
			AscendingButton.OnClick.AddListener(() => { SelectedOrder = AscendingButton; });
			AscendingButton.Height = SortButtonsSize;
			
			DescendingButton = UIRect.Create<FilterButton>(transform, "DescendingButton");
			DescendingButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
			DescendingButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/filter-down");
			DescendingButton.Image.Size = DescendingButton.Size;
			DescendingButton.OnClick.AddListener(() => { OrderAction?.Invoke(EventOrder.Descending); });
			DescendingButton.OnClick.AddListener(() => { SelectedOrder = DescendingButton; });
			DescendingButton.Height = SortButtonsSize;

			SearchInput = InputFieldFactory.Create(transform, InputFieldSize.Small, TextAnchor.MiddleLeft);
			// Enter searches only when the listener's argument is true. Edits already search, so
			// Enter sends the same text again.
			SearchInput.OnEnterPressed.AddListener(focused => { if (focused) Search(); });
			// Every edit calls SearchAction, so handlers receive partial text while the user
			// types.
			SearchInput.OnValueChanged.AddListener(_ => Search());

			SearchButton = UIRect.Create<UIButton>(transform, "SearchButton");
			SearchButton.AddComponent<MouseOverPointer>();
			SearchButton.Size = new Vector2(20, 20);
			SearchButton.Image.Color = Color.black;
			SearchButton.Image.Size = SearchButton.Size;
			SearchButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/search");
			SearchButton.BackgroundColor = Colors.Clear;
			SearchButton.OnClick.AddListener(Search);

			// These initial choices only set the highlight; neither OrderTypeAction nor
			// OrderAction is called for them.
			SelectedOrderType = StartSortButton;
			SelectedOrder = AscendingButton;
		}
		
		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			
			// Each sort-key button is 17% of the bar's width, so a 600-wide bar gives 102.
			StartSortButton.Width = Width * 0.17f;
			LengthSortButton.Width = Width * 0.17f;
			
			SearchButton.CornerRadius = Vector4.one * SearchButton.Height * 0.5f;
			
			StartSortButton.Layout(0, 0.5f, 0f, 0.5f, 5f, 0);
			// The length button starts right where the start-time button ends, at its width plus
			// 5.
			LengthSortButton.Layout(0, 0.5f, 0f, 0.5f, StartSortButton.Width + 5, 0);

			// Half the width minus 50, so a 600-wide bar gives a 250-wide field.
			SearchInput.Width = Width / 2f - 50;
			SearchInput.Height = 30f;
			SearchInput.Layout(1, 0.5f, 1f, 0.5f, 0, 0, 10, 0);
			SearchButton.Layout(1, 0.5f, 1f, 0.5f, 0, 0, 17, 0);

			// The ascending button's offset depends on SearchInput.Width, so it must be set after
			// the line above. The descending button follows 10 units after the ascending button's
			// right edge.
			AscendingButton.Layout(0, 0.5f, 0f, 0.5f, SearchInput.Width + 10f, 0);
			DescendingButton.Layout(0, 0.5f, 0f, 0.5f, AscendingButton.Left + AscendingButton.Width + 10, 0);
			
			// Both direction buttons are shifted 2 units on Top after layout.
			AscendingButton.Top += 2;
			DescendingButton.Top += 2;
		}
		
		private void Search()
		{
			SearchAction?.Invoke(SearchInput.Text);
		}
	}
}
