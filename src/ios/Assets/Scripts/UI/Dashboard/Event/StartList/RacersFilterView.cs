/*
 * Renders a start-list toolbar: Name and FTP sort buttons, ascending and descending direction
 * buttons, and a search field with a button. Clicks report through OrderTypeAction, OrderAction
 * and SearchAction, and also move a single highlighted choice within each button pair.
 * LayoutChildren computes each sort control's position from the one before it, so those buttons
 * are laid out in a fixed sequence.
 */
using System;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.UI.ChangeRoute.Filter;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using UnityEngine;

using static Sydenor.UI.Dashboard.Event.StartList.StartListScreenController;

namespace Sydenor.UI.Dashboard.Event.StartList
{
	public class RacersFilterView : UIView
	{
		private const int SortButtonsSize = 20;
		
		/// <summary>
		/// Assigned by the owner; every invocation is null-conditional, so unassigned actions are
		/// skipped.
		/// </summary>
		public Action<RacersOrderType> OrderTypeAction { get; set; }
		
		public Action<RacersOrderDirection> OrderAction { get; set; }
		
		public Action<string> SearchAction { get; set; }
		
		public FilterButton NameSortButton { get; private set; }
		
		public FilterButton FtpSortButton { get; private set; }
		
		public FilterButton AscendingButton { get; private set; }
		
		public FilterButton DescendingButton { get; private set; }
		
		public UIButton SearchButton { get; private set; }
		
		public UIInputField SearchInput { get; private set; }

		FilterButton selectedOrderButton;
		FilterButton selectedSortButton;

		/// <summary>
		/// Setter-only properties that clear the previous highlight and highlight the new button.
		/// The value must be non-null, since SetSelected is called on it.
		/// </summary>
		FilterButton SelectedOrderButton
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
		
		FilterButton SelectedSortButton
		{
			set
			{
				if (selectedSortButton != null)
				{
					selectedSortButton.SetSelected(false);
				}

				selectedSortButton = value;
				selectedSortButton.SetSelected(true);
			}
		}

		protected override void Initialize()
		{
			base.Initialize();
			BackgroundColor = Colors.Black;

			NameSortButton = UIRect.Create<FilterButton>(transform, "NameSortButton");
			NameSortButton.SetLabel(I18n.Dashboard.Get("onlineRaceFilterName"), 72f);
			// The order action runs before the highlight changes because listeners are added in
			// this order.
			NameSortButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(RacersOrderType.Name));
			NameSortButton.OnClick.AddListener(() => SelectedSortButton = NameSortButton);
			NameSortButton.Height = SortButtonsSize;

			FtpSortButton = UIRect.Create<FilterButton>(transform, "FtpSortButton");
			FtpSortButton.SetLabel(I18n.Training.Get("statisticsFtpTitle"), 72f);
			FtpSortButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(RacersOrderType.Ftp));
			FtpSortButton.OnClick.AddListener(() => SelectedSortButton = FtpSortButton);
			FtpSortButton.Height = SortButtonsSize;

			AscendingButton = UIRect.Create<FilterButton>(transform, "AscendingButton");
			AscendingButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
			AscendingButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/filter-up");
			AscendingButton.Image.Size = AscendingButton.Size;
			AscendingButton.OnClick.AddListener(() => OrderAction?.Invoke(RacersOrderDirection.Ascending));
			AscendingButton.OnClick.AddListener(() => SelectedOrderButton = AscendingButton);

			DescendingButton = UIRect.Create<FilterButton>(transform, "DescendingButton");
			DescendingButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
			DescendingButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/filter-down");
			DescendingButton.Image.Size = DescendingButton.Size;
			DescendingButton.OnClick.AddListener(() => OrderAction?.Invoke(RacersOrderDirection.Descending));
			DescendingButton.OnClick.AddListener(() => SelectedOrderButton = DescendingButton);

			SearchInput = InputFieldFactory.Create(transform, InputFieldSize.Small, TextAnchor.MiddleLeft);
			// Enter only triggers a search while the field reports focus.
			SearchInput.OnEnterPressed.AddListener((focused) =>
			{
				if (focused)
				{
					OnSearch();
				}
			});
			// Every text change searches too, so SearchAction receives each intermediate string;
			// Enter and the button repeat the same search.
			SearchInput.OnValueChanged.AddListener(_ => OnSearch());
			
			SearchButton = UIRect.Create<UIButton>(transform, "SearchButton");
			SearchButton.AddComponent<MouseOverPointer>(); 
			SearchButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
			SearchButton.Image.Size = SearchButton.Size;
			SearchButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/search");
			SearchButton.BackgroundColor = Colors.Clear;
			SearchButton.OnClick.AddListener(OnSearch);

			// Sets the starting highlights to Name and Ascending without invoking OrderTypeAction
			// or OrderAction.
			SelectedSortButton = NameSortButton;
			SelectedOrderButton = AscendingButton;
		}
		
		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// Each sort button takes 17% of the bar, e.g. 102 units for a width of 600.
			NameSortButton.Width = Width * 0.17f;
			FtpSortButton.Width = Width * 0.17f;
			
			// A radius of half the height makes the button round.
			SearchButton.CornerRadius = Vector4.one * SearchButton.Height * 0.5f;

			NameSortButton.Layout		(0, .5f, 0, .5f, 5, 0, 0, 0);
			// Each offset depends on the previous button's Left and Width, so these calls must
			// stay in this order.
			FtpSortButton.Layout		(0, .5f, 0, .5f, NameSortButton.Width, 0, 0, 0);
			AscendingButton.Layout		(0, .5f, 0, .5f, FtpSortButton.Left + FtpSortButton.Width, 0, 0, 0);
			DescendingButton.Layout		(0, .5f, 0, .5f, AscendingButton.Left + AscendingButton.Width + 10, 0, 0, 0);

			// Nudges the arrow icons down 2 units to line up with the text buttons.
			AscendingButton.Top += 2;
			DescendingButton.Top += 2;

			// For a bar 600 wide, the input is 250 wide.
			SearchInput.Width = Width / 2f - 50;
			SearchInput.Height = 30;
			
			SearchInput.Layout(1, .5f, 1, .5f, 0, 0, 10, 0);
			// Offset 17 plus the input width places the button just past the input's far side,
			// e.g. 267 for a 250-wide input.
			SearchButton.Layout(1, .5f, 1, .5f, 0, 0, 17 + SearchInput.Width, 0);
		}

		private void OnSearch()
		{
			SearchAction?.Invoke(SearchInput.Text);
		}
	}
}
