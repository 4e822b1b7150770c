/*
 * Route sort bar: a row of sort-field buttons plus ascending and descending arrow buttons. Each
 * button has two click listeners: one passes its order to OrderTypeAction or OrderAction, the
 * other moves the highlight through the SelectedFilter or SelectedSort setter. Those setters only
 * change the highlight and never call the actions. Search mode swaps the title label for the
 * Default button and reports the matching order type. LayoutChildren lays out only active buttons
 * between the label (or the left edge) and the arrows.
 */
using System;
using System.Collections.Generic;
using PeldaRia.UI;
using Sydenor.UI.ChangeRoute.Routes;
using Sydenor.UI.Factories;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI.ChangeRoute.Filter
{
    public class FilterView : UIRect
    {
        private const string SortAscendingIcon = "Images/Icons/filter-up";
        private const string SortDescendingIcon = "Images/Icons/filter-down";

        public Action<RouteOrderType> OrderTypeAction { get; set; }
        public Action<RouteOrder> OrderAction { get; set; }

        /// <summary>
        /// Android gets narrower labels, 120 px instead of 150, passed to SetLabel as the target
        /// width.
        /// </summary>
        private float ButtonWidth { get => PeldaRia.BuildConfig.IsAndroid ? 120 : 150; }

        public FilterButton DefaultButton { get; private set; }
        public FilterButton AlphabeticalButton { get; private set; }
        public FilterButton DistanceButton { get; private set; }
        public FilterButton RatingButton { get; private set; }
        public FilterButton AvgGradeButton { get; private set; }
        public FilterButton MaxGradeButton { get; private set; }
        public FilterButton SortAscendingButton { get; private set; }
        public FilterButton SortDescendingButton { get; private set; }

        private UILabel filterLabel;
        private FilterButton selectedFilter;
        private FilterButton selectedSort;

        /// <summary>
        /// Moves the highlight from the previous button to the new one. The value is dereferenced,
        /// so it must not be null.
        /// </summary>
        private FilterButton SelectedFilter
        {
            set
            {
                if (selectedFilter != null) selectedFilter.SetSelected(false);
                selectedFilter = value;
                selectedFilter.SetSelected(true);
            }
        }

        private FilterButton SelectedSort
        {
            set
            {
                if (selectedSort != null) selectedSort.SetSelected(false);
                selectedSort = value;
                selectedSort.SetSelected(true);
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            filterLabel = LabelFactory.Create(transform, I18n.Route.Get("filterTitle"), 19);
            filterLabel.name = "filterLabel";
            filterLabel.Color = Colors.LightGray;

            DefaultButton = UIRect.Create<FilterButton>(this.transform, "DefaultButton");
            DefaultButton.SetLabel("Default", ButtonWidth);
            DefaultButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(RouteOrderType.Default));
            DefaultButton.OnClick.AddListener(() => SelectedFilter = DefaultButton);
            // The Default button stays hidden until search mode is turned on.
            DefaultButton.Active = false;

            AlphabeticalButton = UIRect.Create<FilterButton>(this.transform, "AlphabeticalButton");
            AlphabeticalButton.SetLabel(I18n.Route.Get("filterAlphabetical"), ButtonWidth);
            AlphabeticalButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(RouteOrderType.Name));
            AlphabeticalButton.OnClick.AddListener(() => SelectedFilter = AlphabeticalButton);

            DistanceButton = UIRect.Create<FilterButton>(this.transform, "DistanceButton");
            DistanceButton.SetLabel(I18n.Route.Get("filterDistance"), ButtonWidth);
            DistanceButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(RouteOrderType.Distance));
            DistanceButton.OnClick.AddListener(() => SelectedFilter = DistanceButton);

            RatingButton = UIRect.Create<FilterButton>(this.transform, "RatingButton");
            RatingButton.SetLabel(I18n.Route.Get("filterRating"), ButtonWidth);
            RatingButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(RouteOrderType.Rating));
            RatingButton.OnClick.AddListener(() => SelectedFilter = RatingButton);

            AvgGradeButton = UIRect.Create<FilterButton>(this.transform, "AvgGradeButton");
            AvgGradeButton.SetLabel(I18n.Route.Get("filterAverageGrade"), ButtonWidth);
            AvgGradeButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(RouteOrderType.AverageGrade));
            AvgGradeButton.OnClick.AddListener(() => SelectedFilter = AvgGradeButton);

            MaxGradeButton = UIRect.Create<FilterButton>(this.transform, "MaxGradeButton");
            MaxGradeButton.SetLabel(I18n.Route.Get("filterMaxGrade"), ButtonWidth);
            MaxGradeButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(RouteOrderType.MaxGrade));
            MaxGradeButton.OnClick.AddListener(() => SelectedFilter = MaxGradeButton);

            SortAscendingButton = UIRect.Create<FilterButton>(transform, "SortAscendingButton");
            SortAscendingButton.Image.Sprite = Resources.Load<Sprite>(SortAscendingIcon);
            SortAscendingButton.Size = new Vector2(44, 44);
            SortAscendingButton.Image.Size = new Vector2(25, 18);
            SortAscendingButton.OnClick.AddListener(() => OrderAction?.Invoke(RouteOrder.Ascending));
            SortAscendingButton.OnClick.AddListener(() => SelectedSort = SortAscendingButton);

            SortDescendingButton = UIRect.Create<FilterButton>(transform, "SortDescendingButton");
            SortDescendingButton.Image.Sprite = Resources.Load<Sprite>(SortDescendingIcon);
            SortDescendingButton.Size = new Vector2(44, 44);
            SortDescendingButton.Image.Size = new Vector2(25, 18);
            SortDescendingButton.OnClick.AddListener(() => OrderAction?.Invoke(RouteOrder.Descending));
            SortDescendingButton.OnClick.AddListener(() => SelectedSort = SortDescendingButton);

            // The initial highlight is Alphabetical and Ascending. It is only visual: neither
            // action is invoked here.
            SelectedFilter = AlphabeticalButton;
            SelectedSort = SortAscendingButton;
        }

        public void ToggleSearch(bool searchActive)
        {
            DefaultButton.Active = searchActive;
            filterLabel.Active = !searchActive;

            // Unlike the constructor-time selection, this also reports the order type: Default
            // while searching and Name otherwise. The bar is then laid out again because the set
            // of visible buttons has changed.
            SelectedFilter = searchActive ? DefaultButton : AlphabeticalButton;
            OrderTypeAction?.Invoke(searchActive ? RouteOrderType.Default : RouteOrderType.Name);
            this.NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            const float spacing = 10;
            var sortPanelHeight = this.Height;
            // Radius is half the bar height, so the buttons resized to that height below become
            // pills.
            var filterButtonCornerRadius = Vector4.one * sortPanelHeight * 0.5f;

            base.LayoutChildren();

            filterLabel.TrimSize();
            filterLabel.Layout(0f, 0.5f, 0f, 0.5f, 50f, 0, 0, 0);
            SortDescendingButton.Layout(1, 0.5f, 1, 0.5f);
            // The ascending arrow sits to the left of the descending one. Its right offset is the
            // space the descending button takes from the right edge plus a 10 px gap. For example,
            // Width 1000 with the descending button's Left at 956 gives 54.
            SortAscendingButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, Width - SortDescendingButton.Left + spacing, 0);

            // With the title label hidden in search mode, the filter buttons start at the left
            // edge.
            var layoutRectLeft = filterLabel.Active ? filterLabel.Right : 0;
            var layoutRectRight = SortAscendingButton.Left;

            // Built in a fixed left-to-right order, and AddButtonToLayoutGroup skips inactive
            // buttons, so the hidden Default button takes no slot.
            var filterButtonsLayoutGroup = new List<FilterButton>();

            AddButtonToLayoutGroup(DefaultButton, filterButtonsLayoutGroup);
            AddButtonToLayoutGroup(AlphabeticalButton, filterButtonsLayoutGroup);
            AddButtonToLayoutGroup(DistanceButton, filterButtonsLayoutGroup);
            AddButtonToLayoutGroup(RatingButton, filterButtonsLayoutGroup);
            AddButtonToLayoutGroup(AvgGradeButton, filterButtonsLayoutGroup);
            AddButtonToLayoutGroup(MaxGradeButton, filterButtonsLayoutGroup);

            var layoutRect = new Rect(layoutRectLeft, 0, layoutRectRight - layoutRectLeft, Height);
            HorizontalLayout.LayoutGroup(filterButtonsLayoutGroup, layoutRect);
            
            // After horizontal placement, every button is pinned to the top and given the full bar
            // height.
            filterButtonsLayoutGroup.ForEach(button =>
            {
                button.Position = new Vector2(button.Position.x, 0);
                button.Height = sortPanelHeight;
                button.CornerRadius = filterButtonCornerRadius;
            });

            // The arrows become square buttons with the bar height as their side, matching the
            // pill radius.
            SortAscendingButton.Size = new Vector2(sortPanelHeight, sortPanelHeight);
            SortDescendingButton.Size = new Vector2(sortPanelHeight, sortPanelHeight);
            SortAscendingButton.CornerRadius = filterButtonCornerRadius;
            SortDescendingButton.CornerRadius = filterButtonCornerRadius;
        }

        private void AddButtonToLayoutGroup(FilterButton button, List<FilterButton> group)
        {
            if (button.Active) group.Add(button);
        }
    }
}
