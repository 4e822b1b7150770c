/*
 * Builds dropdowns that look like black buttons with a down-arrow icon and white list items.
 * Create hooks item styling onto OnItemAdded, sets the height from ButtonFactory.GetHeight and
 * calls SetStyle. SetStyle applies ButtonFactory's button styling first, then overrides the
 * colours, label wrapping, icon and list appearance.
 */
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using Sydenor.UI.Common;
using UnityEngine;

namespace Sydenor.UI.Factories
{

    public static class DropdownFactory
    {

        public const float ItemHeight = 30f;
        public static readonly Vector2 IconSize = new Vector2(10f, 8f);
        public const float RightInset = 20f;
        public const string IconPath = "Images/Icons/arrow-down";

        public static UIDropdown Create(Transform parent, string name, ButtonSize size = ButtonSize.Plain)
        {
            var dropdown = UIRect.Create<UIDropdown>(parent, name);
            // Items are styled only as they are added, so this listener must be attached before
            // any items are added if every item is to get the white background and black centred
            // text.
            dropdown.OnItemAdded.AddListener(item => {
                item.BackgroundColor = Colors.White;
                LabelFactory.SetStyle(item.Label, 16, FontTypeFace.Proportional);
                item.Label.Color = Colors.Black;
                item.Label.Alignment = TextAnchor.MiddleCenter;
                item.Label.HorizontalOverflow = HorizontalWrapMode.Wrap;
                item.Label.VerticalOverflow = VerticalWrapMode.Truncate;
            });
            dropdown.Height = ButtonFactory.GetHeight(size);
            DropdownFactory.SetStyle(dropdown);
            // The width is fitted after SetStyle has set the font, icon and right inset, so the
            // preferred width accounts for them.
            dropdown.SetPreferredWidth();
            dropdown.AddComponent<MouseOverPointer>();
            return dropdown;
        }

        public static void SetStyle(UIDropdown dropdown)
        {
            // Runs first because it sets the rounded corners and label font that the lines below
            // build on.
            ButtonFactory.SetStyle(dropdown);
            dropdown.BackgroundColor = Colors.Black;
            dropdown.ItemHeight = DropdownFactory.ItemHeight;
            dropdown.Label.Alignment = TextAnchor.MiddleCenter;
            dropdown.Label.HorizontalOverflow = HorizontalWrapMode.Wrap;
            dropdown.Label.VerticalOverflow = VerticalWrapMode.Truncate;
            dropdown.Icon = Resources.Load<Sprite>(IconPath);
            dropdown.Image.Size = DropdownFactory.IconSize;
            dropdown.Image.Color = Colors.White50;
            dropdown.RightInset = DropdownFactory.RightInset;
            dropdown.ItemsView.SetCornerRadius(12f);
            dropdown.ItemsView.MaskChildren = true;
        }
    }



}
