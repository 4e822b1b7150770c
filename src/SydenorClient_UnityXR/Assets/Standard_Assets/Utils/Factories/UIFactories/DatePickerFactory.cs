/*
 * Builds date pickers with a label, an error message, and day, month and year dropdowns at a fixed
 * 225x44 size. Create sets the texts and size, then hands off to SetStyle. SetStyle colours the
 * picker, rounds it, sizes the three dropdowns and styles each one through SetDropdownStyle. Each
 * dropdown's change listener recolours its arrow icon according to whether the first entry or a
 * later one is chosen.
 */
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using Sydenor.UI.Common;
using UnityEngine;
using PeldaRia;

namespace Sydenor.UI.Factories
{
    public static class DatePickerFactory
    {
        public const float Height = 44f;
        public const float DefaultWidth = 225f;

        public static UIDatePicker Create(Transform parent, string label, string validationErrorMessage)
        {
            var datePicker = UIRect.Create<UIDatePicker>(parent, null);
            datePicker.LabelText = label;
            datePicker.ErrorMessageText = validationErrorMessage;
            datePicker.Size = new Vector2(DatePickerFactory.DefaultWidth, DatePickerFactory.Height);
            // SetStyle reads the size-independent parts only, so Create's size is kept. SetStyle
            // can also restyle a picker made elsewhere.
            DatePickerFactory.SetStyle(datePicker);
            return datePicker;
        }

        public static void SetStyle(UIDatePicker datePicker)
        {
            datePicker.BorderColor = Colors.Orange;
            datePicker.BorderWidth = 0f;
            datePicker.SelectedBackgroundColor = Colors.Blue;
            datePicker.NotSelectedBackgroundColor = Colors.LightGray;
            datePicker.SelectedForegroundColor = Colors.White;
            datePicker.NotSelectedForegroundColor = Colors.Black;
            datePicker.SetCornerRadius(float.MaxValue);

            // The day and month dropdowns are 52 wide and the year dropdown 64, all 32 high inside
            // the 44-high picker.
            datePicker.DayDropdown.Size = new Vector2(52, 32);
            DatePickerFactory.SetDropdownStyle(datePicker.DayDropdown, datePicker.SelectedForegroundColor, datePicker.NotSelectedForegroundColor);

            datePicker.MonthDropdown.Size = new Vector2(52, 32);
            DatePickerFactory.SetDropdownStyle(datePicker.MonthDropdown, datePicker.SelectedForegroundColor, datePicker.NotSelectedForegroundColor);

            datePicker.YearDropdown.Size = new Vector2(64, 32);
            DatePickerFactory.SetDropdownStyle(datePicker.YearDropdown, datePicker.SelectedForegroundColor, datePicker.NotSelectedForegroundColor);

            // The picker label uses WorkSansBold at 16 in gray. The error label uses the same font
            // and size in DarkOrange, so the two line up.
            LabelFactory.SetStyle(datePicker.Label, 16, Fonts.WorkSansBold);
            datePicker.Label.Color = Colors.Gray;
            datePicker.ErrorLabel.Color = Colors.DarkOrange;
            datePicker.ErrorLabel.Font = Fonts.WorkSansBold;
            datePicker.ErrorLabel.FontSize = 16;
        }

        /// <summary>
        /// The two colours arrive as Color values read from the picker when SetStyle runs. The
        /// listener keeps using them even if the picker's foreground colours are changed
        /// afterwards.
        /// </summary>
        private static void SetDropdownStyle(UIDropdown dropdown, Color selectedForegroundColor, Color notSelectedForegroundColor)
        {
            dropdown.ItemHeight = 30;
            dropdown.Label.Alignment = TextAnchor.MiddleLeft;
            dropdown.Label.FontSize = 12;
            dropdown.Label.Font = Fonts.WorkSansBlack;
            dropdown.Icon = Resources.Load<Sprite>("Images/Icons/arrow-down");
            dropdown.Image.Size = new Vector2(10f, 5f);
            dropdown.Image.Color = Colors.Black;
            dropdown.LeftInset = 7f;
            dropdown.RightInset = 7f;
            dropdown.ItemsView.SetCornerRadius(12f);
            dropdown.ItemsView.MaskChildren = true;
            dropdown.SetCornerRadius(float.MaxValue);
            // Index 0 gives the not-selected colour, black as set up in SetStyle. Any other index
            // gives the selected colour, white. The initial black icon therefore matches index 0.
            dropdown.OnValueChanged.AddListener( i => { 
                dropdown.Image.Color = i == 0 ? notSelectedForegroundColor : selectedForegroundColor;
            });
        }
        
    }
}
