/*
 * Builds the filter bar above the racer list: two sort-field buttons (name, FTP), two direction
 * buttons (up, down), and a search input with a search button. Each sort or direction button has
 * two click listeners: the first forwards the matching enum value through OrderTypeAction or
 * OrderAction, and the second moves the highlight to that button through a private setter that
 * clears the previous one. Search requests come from typing, from Enter while the input is
 * focused, and from the search button, and all of them pass the current input text to
 * SearchAction. The owner must assign the three callbacks; if one is null, clicks only change the
 * highlight.
 */
using System;
using Sydenor.UI.ChangeRoute.Filter;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Dashboard.OnlineRace.StartList
{
	public class RacersFilterView : UIView
	{
		private const int SortButtonsSize = 20;

		private FilterButton selectedOrderButton;

		private FilterButton selectedSortButton;

		public FilterButton NameSortButton { get; private set; }

		public FilterButton FtpSortButton { get; private set; }

		public FilterButton AscendingButton { get; private set; }

		public FilterButton DescendingButton { get; private set; }
		
		public UIButton SearchButton { get; private set; }
		
		public UIInputField SearchInput { get; private set; }

		public Action<StartListScreenController.RacersOrderType> OrderTypeAction { get; set; }

		public Action<StartListScreenController.RacersOrderDirection> OrderAction { get; set; }

		public Action<string> SearchAction { get; set; }

		/// <summary>
		/// Keeps one highlighted direction button: clears the old one, then marks the new one. The
		/// value must be non-null because SetSelected is called on it.
		/// </summary>
		private FilterButton SelectedOrderButton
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

		/// <summary>
		/// Works like SelectedOrderButton, but for the Name/FTP sort buttons, so only one sort
		/// field is highlighted at a time.
		/// </summary>
		private FilterButton SelectedSortButton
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
			NameSortButton.SetLabel(I18n.Dashboard.Get("onlineRaceFilterName"));
			// Reads the callback into a local first, so the null check and the call use the same
			// delegate.
			NameSortButton.OnClick.AddListener(delegate
			{
				Action<StartListScreenController.RacersOrderType> orderTypeAction = OrderTypeAction;
				if (orderTypeAction != null)
				{
					orderTypeAction(StartListScreenController.RacersOrderType.Name);
				}
			});
			NameSortButton.OnClick.AddListener(delegate
			{
				SelectedSortButton = NameSortButton;
			});
			NameSortButton.Height = 20f;
			FtpSortButton = UIRect.Create<FilterButton>(transform, "FtpSortButton");
			FtpSortButton.SetLabel(I18n.Training.Get("statisticsFtpTitle"));
			FtpSortButton.OnClick.AddListener(delegate
			{
				Action<StartListScreenController.RacersOrderType> orderTypeAction2 = OrderTypeAction;
				if (orderTypeAction2 != null)
				{
					orderTypeAction2(StartListScreenController.RacersOrderType.Ftp);
				}
			});
			FtpSortButton.OnClick.AddListener(delegate
			{
				SelectedSortButton = FtpSortButton;
			});
			FtpSortButton.Height = 20f;
			AscendingButton = UIRect.Create<FilterButton>(transform, "AscendingButton");
			AscendingButton.Size = new Vector2(20f, 20f);
			AscendingButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/filter-up");
			AscendingButton.Image.Size = AscendingButton.Size;
			AscendingButton.OnClick.AddListener(delegate
			{
				Action<StartListScreenController.RacersOrderDirection> orderAction = OrderAction;
				if (orderAction != null)
				{
					orderAction(StartListScreenController.RacersOrderDirection.Ascending);
				}
			});
			AscendingButton.OnClick.AddListener(delegate
			{
				SelectedOrderButton = AscendingButton;
			});
			DescendingButton = UIRect.Create<FilterButton>(transform, "DescendingButton");
			DescendingButton.Size = new Vector2(20f, 20f);
			DescendingButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/filter-down");
			DescendingButton.Image.Size = DescendingButton.Size;
			DescendingButton.OnClick.AddListener(delegate
			{
				Action<StartListScreenController.RacersOrderDirection> orderAction2 = OrderAction;
				if (orderAction2 != null)
				{
					orderAction2(StartListScreenController.RacersOrderDirection.Descending);
				}
			});
			DescendingButton.OnClick.AddListener(delegate
			{
				SelectedOrderButton = DescendingButton;
			});
			
			SearchInput = InputFieldFactory.Create(transform, InputFieldSize.Small, TextAnchor.MiddleLeft);
			// The event passes a focus flag, and the search runs only while the input is focused.
			SearchInput.OnEnterPressed.AddListener(focused =>
			{
				if (focused)
				{
					OnSearch();
				}
			});
			// Each edit re-runs the search, so the list filters live as the user types; Enter and
			// the button repeat the same query.
			SearchInput.OnValueChanged.AddListener(_ => OnSearch());
			
			SearchButton = UIRect.Create<UIButton>(transform, "SearchButton");
			SearchButton.AddComponent<MouseOverPointer>();
			SearchButton.Size = new Vector2(20f, 20f);
			SearchButton.Image.Size = SearchButton.Size;
			SearchButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/search");
			SearchButton.BackgroundColor = Colors.Clear;
			SearchButton.OnClick.AddListener(OnSearch);
			
			// Sets only the highlight and invokes no callback, so it must match the controller's
			// default enum values (Name, Ascending) or the highlight and the list order would
			// disagree.
			SelectedSortButton = NameSortButton;
			SelectedOrderButton = AscendingButton;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			// Each sort button takes 17% of the bar. At the 447 width the screen gives this view,
			// that is about 76.
			NameSortButton.Width = Width * 0.17f;
			FtpSortButton.Width = Width * 0.17f;
			// A radius of half the height turns the 20×20 button into a circle.
			SearchButton.CornerRadius = Vector4.one * SearchButton.Height * 0.5f;

			// Each button's offset comes from the one before it, so the four buttons chain left to
			// right with a 10-unit gap between the two arrows.
			NameSortButton.Layout(0f, 0.5f, 0f, 0.5f, 5f);
			FtpSortButton.Layout(0f, 0.5f, 0f, 0.5f, NameSortButton.Width);
			AscendingButton.Layout(0f, 0.5f, 0f, 0.5f, FtpSortButton.Left + FtpSortButton.Width);
			DescendingButton.Layout(0f, 0.5f, 0f, 0.5f, AscendingButton.Left + AscendingButton.Width + 10f);
			// Moves the arrow icons down by 2 after layout so they line up with the text buttons.
			AscendingButton.Top += 2f;
			DescendingButton.Top += 2f;
			
			// At a width of 447 the input is 447/2 − 50 = 173.5 wide and 30 high.
			SearchInput.Width = Width / 2f - 50f;
			SearchInput.Height = 30f;
			SearchInput.Layout(1, .5f, 1, .5f, 0, 0, 10);
			// The button's offset is the input width plus 17, so it stays next to the input when
			// the input resizes.
			SearchButton.Layout(1, .5f, 1, .5f, 0, 0, 17f + SearchInput.Width);
		}
		
		private void OnSearch()
		{
			SearchAction?.Invoke(SearchInput.Text);
		}
	}
}
