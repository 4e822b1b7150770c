/*
 * Lets the user pick a date from day, month and year dropdowns, each starting with a placeholder
 * item at index 0. Because of that placeholder, the day and month indices equal the day and month
 * numbers. The year is read back from the year dropdown's label text. Validation turns on a red
 * error label and a border whenever the three choices do not form a real date. It also notifies
 * ErrorMessageVisibilityChanged so the owner can react to the size change.
 */
using System;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Common
{
	public class UIDatePicker : UIView
	{
		private const int MaxItemsHeight = 200;
		/// <summary>
		/// Computed once when the type is first used, so the year range is fixed for the session:
		/// the current year and the 100 years before it.
		/// </summary>
		private static readonly int MinYear = DateTime.Now.Year - 100;
		private static readonly int MaxYear = DateTime.Now.Year;
		private const int MinDay = 1;
		private const int MaxDay = 31;

		public UILabel Label { get; private set; }
		public UILabel ErrorLabel { get; private set; }
		public UIDropdown DayDropdown { get; private set; }
		public UIDropdown MonthDropdown { get; private set; }
		public UIDropdown YearDropdown { get; private set; }
		
		public string LabelText
		{
			get { return Label.Text; }
			set 
			{
				Label.Text = value;
				Label.TrimSize();
			}
		}

		public Action ErrorMessageVisibilityChanged { get; set; }

		public string ErrorMessageText
		{
			get => ErrorLabel.Text;
			set
			{
				ErrorLabel.Text = value;
				ErrorLabel.TrimSize();
			}
		}

		public Color NotSelectedBackgroundColor { get; set; } = Color.gray;
		public Color SelectedBackgroundColor { get; set; } = Color.white;
		public Color NotSelectedForegroundColor { get; set; } = Color.black;
		public Color SelectedForegroundColor { get; set; } = Color.black;

		/// <summary>
		/// Returns DateTime.MinValue when the selection is not a valid date. For example, day index
		/// 15, month index 3 and year label "1990" give 15 March 1990.
		/// </summary>
		public DateTime Date
		{
			get
			{
				if (!ValidateInputDate())
					return DateTime.MinValue;

				var day = DayDropdown.SelectedIndex;
				var month = MonthDropdown.SelectedIndex;
				return new DateTime(int.Parse(YearDropdown.Label.Text), month, day);
			}
		}

		protected override void Initialize()
		{
			base.Initialize();

			BackgroundColor = Color.white;

			Label = Create<UILabel>(transform, "Label");
			Label.TrimSize();
			Label.Alignment = TextAnchor.UpperLeft;
			Label.HorizontalOverflow = HorizontalWrapMode.Overflow;
			Label.VerticalOverflow = VerticalWrapMode.Overflow;
			Label.Color = Color.black;

			ErrorLabel = Create<UILabel>(transform, "ErrorLabel");
			ErrorLabel.TrimSize();
			ErrorLabel.Alignment = TextAnchor.UpperLeft;
			ErrorLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
			ErrorLabel.VerticalOverflow = VerticalWrapMode.Overflow;
			ErrorLabel.Color = Color.red;
			ErrorLabel.Active = false;

			DayDropdown = DropdownFactory.Create(transform, nameof(DayDropdown), ButtonSize.Plain);
			DayDropdown.MaxHeight = MaxItemsHeight;
			DayDropdown.Width = 45;
			// Row text is set to size 14 as each item is created. Color updates run on every
			// selection change, so a placeholder pick shows the not-selected colors.
			DayDropdown.OnItemAdded.AddListener(i => { i.Label.FontSize = 14; });
			DayDropdown.OnValueChanged.AddListener((_) => UpdateDropdownColors(DayDropdown));

			MonthDropdown = DropdownFactory.Create(transform, nameof(MonthDropdown), ButtonSize.Plain);
			MonthDropdown.MaxHeight = MaxItemsHeight;
			MonthDropdown.Width = 45;
			MonthDropdown.OnItemAdded.AddListener(i => { i.Label.FontSize = 14; });
			MonthDropdown.OnValueChanged.AddListener((_) => UpdateDropdownColors(MonthDropdown));

			YearDropdown = DropdownFactory.Create(transform, nameof(YearDropdown), ButtonSize.Plain);
			YearDropdown.MaxHeight = MaxItemsHeight;
			YearDropdown.Width = 80;
			YearDropdown.OnItemAdded.AddListener(i => { i.Label.FontSize = 14; });
			YearDropdown.OnValueChanged.AddListener((_) => UpdateDropdownColors(YearDropdown));

            // Sets the default size before the items are added.
            Size = new Vector2(200, 40);

			// Index 0 is the placeholder, so 31 numbered days follow at indices 1 to 31.
			DayDropdown.AddItem(I18n.General.Get("dayShortcut"));
			for (var i = MinDay; i <= MaxDay; i++)
			{
				DayDropdown.AddItem(i.ToString());
			}

			MonthDropdown.AddItem(I18n.General.Get("monthShortcut"));
			var months = new[]
			{
				I18n.General.Get("january"), I18n.General.Get("february"), I18n.General.Get("march"),
				I18n.General.Get("april"), I18n.General.Get("may"), I18n.General.Get("june"),
				I18n.General.Get("july"), I18n.General.Get("august"), I18n.General.Get("september"),
				I18n.General.Get("october"), I18n.General.Get("november"), I18n.General.Get("december")
			};
			foreach (var month in months)
			{
				// Shows the first three characters of each localized month name, so every name
				// needs at least three characters.
				MonthDropdown.AddItem(month.Substring(0, 3));
			}

			YearDropdown.AddItem(I18n.General.Get("yearShortcut"));
			// Years are listed newest first, so index 1 is the current year and the last index is
			// the current year minus 100.
			for (var i = MaxYear; i >= MinYear; i--)
			{
				YearDropdown.AddItem(i.ToString());
			}
		}

		/// <summary>
		/// Resets all three dropdowns to their placeholders. The validation listeners are added
		/// after the color listeners from Initialize.
		/// </summary>
		protected override void Start()
		{
			DayDropdown.SelectedIndex = 0;
			MonthDropdown.SelectedIndex = 0;
			YearDropdown.SelectedIndex = 0;

			DayDropdown.OnValueChanged.AddListener((_) => ValidateAndShowError());
			MonthDropdown.OnValueChanged.AddListener((_) => ValidateAndShowError());
			YearDropdown.OnValueChanged.AddListener((_) => ValidateAndShowError());
		}

		void UpdateDropdownColors(UIDropdown dropdown)
		{
			// Index 0 is the placeholder and gets the not-selected colors, while any real choice
			// gets the selected colors.
			dropdown.BackgroundColor = (dropdown.SelectedIndex == 0) ? NotSelectedBackgroundColor : SelectedBackgroundColor;
			dropdown.Label.Color = (dropdown.SelectedIndex == 0) ? NotSelectedForegroundColor : SelectedForegroundColor;
		}

		public void ValidateAndShowError()
		{
			var inputIsValid = ValidateInputDate();
			var hideError = inputIsValid;

			// Returns early when the error label already has the wanted visibility, so the border
			// and the callback change only on a transition.
			if(ErrorLabel.Hidden == hideError)
				return;

			ErrorLabel.Hidden = hideError;
			// A border of width 2 marks the invalid state, and width 0 removes it.
			BorderWidth = hideError ? 0 : 2;
			ErrorMessageVisibilityChanged?.Invoke();
		}

		/// <summary>
		/// Fails on any placeholder selection or an unparsable year label. It also fails on a day
		/// the month lacks: 31 with April, or 29 with February 2023, makes the DateTime constructor
		/// throw ArgumentOutOfRangeException. February 29 in 2024 passes.
		/// </summary>
		private bool ValidateInputDate()
		{
			var day = DayDropdown.SelectedIndex;
			if (day == 0)
				return false;

			var month = MonthDropdown.SelectedIndex;
			if (month == 0)
				return false;

			if (YearDropdown.SelectedIndex == 0)
				return false;

			int year;
			if (!int.TryParse(YearDropdown.Label.Text, out year))
				return false;

			try
			{
				var d = new DateTime(year, month, day);
			}
			catch (ArgumentOutOfRangeException)
			{
				return false;
			}
			
			return true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			Label.TrimSize();

			Label.Layout(0f, 0.5f, 0f, 0.5f, 10, 0, 0, 0);

			// The year dropdown sits at the right edge. Month and day are chained leftward from it
			// with 10-unit gaps and share its vertical center.
			YearDropdown.Layout(1, .5f, 1, .5f, 0, 0, 10, 0);
			MonthDropdown.Right = YearDropdown.Left - 10;
			MonthDropdown.CenterY = YearDropdown.CenterY;
			DayDropdown.Right = MonthDropdown.Left - 10;
			DayDropdown.CenterY = MonthDropdown.CenterY;

			// Places the error label around the view's bottom center.
			ErrorLabel.Layout(0.5f, 1, 0.5f, 0, 0, 0, 0, 0);
		}
	}
}
