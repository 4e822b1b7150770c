/*
 * Shows a horizontally scrolling row of text tabs with an underline under the selected one.
 * SetTabs rebuilds the buttons only when the texts change. LayoutChildren packs the tabs edge to
 * edge, sets the scroll content to their total width and places the underline. Clicking a tab
 * selects it and raises TabSelected with its index. The selected index is stored apart from the
 * tab list and is not reset on rebuild, so SelectedTab checks it against the current count.
 */
using System;
using System.Collections.Generic;
using Sydenor.UI.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.TabBar
{
    public class TabBarView : UIScrollView
    {
        private const float TabHeight = 48;
        private const float TabInnerInset = 16;
        private const float UnderlineHeight = 2;

        private static readonly Color SelectedColor = Colors.Workouts.Jonquil;
        private static readonly Color DeselectedColor = Colors.Workouts.Light;
        private static readonly Color DisabledColor = Colors.Workouts.White24;

        private readonly List<UIButton> tabs = new List<UIButton>();

        /// <summary>
        /// -1 means no selection. The index survives a SetTabs rebuild, so an index past the new
        /// count just yields no selected tab.
        /// </summary>
        private int selectedIndex = -1;

        private UIView underlineView;

        public Action<int> TabSelected { get; set; }

        public int SelectedIndex
        {
            get { return selectedIndex; }
        }

        private UIButton SelectedTab
        {
            get
            {
                // Returns null both for -1 and for an index left over from a longer tab list.
                if (selectedIndex == -1 || selectedIndex > tabs.Count - 1)
                {
                    return null;
                }

                return tabs[selectedIndex];
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            // With the scroll bar removed and vertical scrolling off, the strip scrolls sideways
            // without a visible bar.
            Destroy(HorizontalScrollBar.gameObject);
            Vertical = false;

            // The underline is created inside Content so it scrolls with the tabs.
            underlineView = Create<UIView>(Content.transform, "underlineView");
            underlineView.Height = UnderlineHeight;
            underlineView.BackgroundColor = SelectedColor;
        }

        public void SetTabs(params string[] texts)
        {
            // Returning early when the texts are unchanged keeps the existing buttons, and the
            // selected label colour, across repeated calls with the same texts.
            if (!NeedsUpdateTabs(texts))
            {
                return;
            }

            ClearTabs();
            AddTabs(texts);
            LayoutChildrenIfNeeded();
        }

        private void AddTabs(params string[] texts)
        {
            foreach (var text in texts)
            {
                AddTab(text);
            }
        }

        private void AddTab(string text)
        {
            var tab = CreateTab(text);
            tabs.Add(tab);
            NeedsLayoutChildren = true;
        }

        private void ClearTabs()
        {
            foreach (var tab in tabs)
            {
                Destroy(tab.gameObject);
            }

            tabs.Clear();
        }

        private UIButton CreateTab(string text)
        {
            var tab = Create<UIButton>(Content.transform);
            // The name is taken from the count before this tab is added, so the first tab is "Tab
            // 1".
            tab.name = string.Format("Tab {0}", tabs.Count + 1);
            tab.Text = text;

            tab.OnClick.AddListener(() =>
            {
                // The index is looked up at click time. If the tab is no longer in the list,
                // IndexOf gives -1, which clears the selection without raising TabSelected.
                var index = tabs.IndexOf(tab);
                SelectTab(index);
                if (index != -1)
                {
                    TabSelected?.Invoke(index);
                }
            });

            // The button's tint colours apply to the label text rather than the background. The
            // label's resting colour is set separately below, and SelectTab changes it.
            tab.ButtonComponent.targetGraphic = tab.Label.TextComponent;
            var colors = tab.ButtonComponent.colors;
            colors.disabledColor = DisabledColor;
            colors.highlightedColor = SelectedColor;
            colors.selectedColor = Colors.Workouts.White;
            colors.pressedColor = Colors.Workouts.White;
            tab.ButtonComponent.colors = colors;
            tab.BackgroundColor = Colors.Clear;
            tab.LeftInset = TabInnerInset;
            tab.RightInset = TabInnerInset;
            tab.MinWidth = 44;
            tab.Label.Font = Fonts.Workouts.BarlowCondensed400;
            tab.Label.FontSize = 32;
            tab.Label.Color = DeselectedColor;
            tab.AddComponent<MouseOverPointer>();

            return tab;
        }

        public void SelectTab(int index)
        {
            // The old tab is set back to DeselectedColor before the index changes, then the new
            // tab gets SelectedColor. The new index is stored as given.
            var tab = SelectedTab;
            if (tab != null)
            {
                tab.Label.Color = DeselectedColor;
            }

            selectedIndex = index;

            tab = SelectedTab;
            if (tab != null)
            {
                tab.Label.Color = SelectedColor;
            }

            LayoutUnderlineView();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var x = LayoutTabs();
            // Content is as wide as all the tabs together, so the view scrolls once they exceed
            // the visible width; tabs 120 and 90 wide give 210.
            Content.Size = new Vector2(x, Height);

            LayoutUnderlineView();
        }

        private float LayoutTabs()
        {
            var x = 0f;
            // Each tab is TabHeight tall and centred vertically in the bar.
            var y = Height / 2f;
            foreach (var tab in tabs)
            {
                tab.SetPreferredWidth();
                tab.Height = TabHeight;
                tab.Left = x;
                tab.CenterY = y;
                x = tab.Right;
            }

            return x;
        }

        private void LayoutUnderlineView()
        {
            var tab = SelectedTab;
            // When no tab is selected, the underline stays where it was.
            if (tab != null)
            {
                underlineView.Width = tab.Width;
                underlineView.CenterX = tab.CenterX;
                underlineView.Bottom = tab.Bottom;
            }
        }

        private bool NeedsUpdateTabs(params string[] texts)
        {
            // Texts are compared ordinally by position, so the same texts in a different order
            // count as a change.
            if (tabs.Count != texts.Length)
            {
                return true;
            }

            for (var i = 0; i < tabs.Count; i++)
            {
                if (!string.Equals(tabs[i].Text, texts[i]))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
