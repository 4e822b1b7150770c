/*
 * Horizontally scrolling strip of route category tiles that feeds its own list view as the data
 * source. UpdateView replaces the category list and reloads the list. The list then calls
 * GetItemCount, GetItemWidth and GetItem, and GetItem reuses recycled tiles and rebinds them to
 * the category at that index. Clicking a tile sets SelectedIndex, which updates the highlight, and
 * then raises CategorySelected with the category id. The scrollbar is removed, so the arrow
 * buttons step the strip one item at a time. The controller attached in Awake loads the data.
 */
using System;
using System.Collections.Generic;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using Sydenor.Backend.Category;
using Sydenor.UI.Common;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI.ChangeRoute.Categories
{
    public class CategoriesView : UIView, IHorizontalListViewDataSource
    {
        private const string ItemRecycleId = "ItemRecycleId";
        private const int CategoryViewWidth = 188;
        private const int CategoryViewHeight = 100;

        private const int Space = 20;
        /// <summary>
        /// Each slot is a 188 px tile plus 20 px of spacing, so one item is 208 px wide.
        /// </summary>
        private const int ItemWidth = CategoryViewWidth + Space;

        private List<CategoryData> categories = new List<CategoryData>();

        public UIHorizontalListView ListView { get; private set; }
        public UIButton PreviousButton { get; private set; }
        public UIButton NextButton { get; private set; }

        public CategoriesViewController Controller { get; private set; }
        public Action<int> CategorySelected { get; set; }
        public Action DataChanged;

        private UIWaitingIndicatorView waitingIndicator;
        /// <summary>
        /// -1 means no category is selected.
        /// </summary>
        private int selectedIndex = -1;

        public int SelectedIndex
        {
            get => selectedIndex;
            // Only tiles the list currently holds can be updated here, because GetCategoryView
            // returns null for others. A tile built later gets its highlight from selectedIndex
            // inside GetItem instead.
            set
            {
                var currentIndex = SelectedIndex;
                if (currentIndex != -1)
                {
                    var categoryView = GetCategoryView(currentIndex);
                    if (categoryView != null)
                    {
                        categoryView.Selected = false;
                    }
                }

                if (value != -1)
                {
                    var categoryView = GetCategoryView(value);
                    if (categoryView != null)
                    {
                        categoryView.Selected = true;
                    }
                }

                // The field is written last because the deselect step above reads the old value
                // through SelectedIndex.
                selectedIndex = value;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<CategoriesViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            ListView = HorizontalListViewFactory.Create(transform);
            ListView.DataSource = this;
            Destroy(ListView.HorizontalScrollBar.gameObject);

            PreviousButton = UIRect.Create<UIButton>(transform);
            PreviousButton.AddComponent<MouseOverPointer>();
            PreviousButton.Size = new Vector2(24, 48);
            PreviousButton.ImageComponent.sprite = Resources.Load<Sprite>("Images/Icons/arrow-left");
            PreviousButton.OnClick.AddListener(Previous);
            
            NextButton = UIRect.Create<UIButton>(transform);
            NextButton.AddComponent<MouseOverPointer>();
            NextButton.Size = new Vector2(24, 48);
            NextButton.ImageComponent.sprite = Resources.Load<Sprite>("Images/Icons/arrow-right");
            NextButton.OnClick.AddListener(Next);
            
            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
            waitingIndicator.SetTarget(this);
        }

        public void ShowWaitingIndicator(bool show)
        {
            if (show)
            {
                waitingIndicator.Show();
            }
            else
            {
                waitingIndicator.Hide();
            }
        }

        public void UpdateView(IEnumerable<CategoryData> categories)
        {
            if (categories != null)
            {
                // The sequence is copied into a new list, so later changes to the caller's
                // collection do not affect the rows. A null input leaves null here, and
                // GetItemCount then reports 0.
                this.categories = new List<CategoryData>(categories);
            }
            else
            {
                this.categories = null;
            }

            ListView.ReloadData();
            // Raised after the reload so that listeners see the new rows.
            DataChanged?.Invoke();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Width minus 80 leaves room at both edges for the 24 px arrow buttons, which are
            // anchored left and right.
            ListView.Size = new Vector2(Width - 80, Height);
            ListView.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            PreviousButton.Layout(0, 0.5f, 0, 0.5f);
            NextButton.Layout(1, 0.5f, 1, 0.5f);
        }

        public int GetItemCount()
        {
            return GetItemCount(ListView);
        }
        
        public int GetItemCount(UIHorizontalListView listView)
        {
            if (categories == null) return 0;
            return categories.Count;
        }
        
        public UIListViewItem GetItem(int index)
        {
            return GetItem(ListView, index);
        }

        public UIListViewItem GetItem(UIHorizontalListView listView, int index)
        {
            // A recycled tile can still carry the previous row's click handler. That is why
            // RemoveAllListeners runs before the new handler is added below.
            var listViewItem = listView.GetRecycledItem(ItemRecycleId) as CategoryListViewItem;
            if (listViewItem == null)
            {
                listViewItem = UIRect.Create<CategoryListViewItem>();
                listViewItem.RecycleId = ItemRecycleId;
                listViewItem.AutoDestroy = true;
                // The tile is 188 px inside a 208 px slot. CategoryListViewItem centres it, which
                // leaves 10 px on each side.
                listViewItem.CategoryView.Size = new Vector2(CategoryViewWidth, CategoryViewHeight);
            }

            var category = categories[index];
            
            listViewItem.CategoryView.OnClick.RemoveAllListeners();
            listViewItem.CategoryView.SetCategoryName(category.Name);
            listViewItem.CategoryView.SetCategoryLogo(category.PictureUrl);
            listViewItem.CategoryView.Selected = index == selectedIndex;
            // The closure captures this row's index and category. A click first moves the
            // highlight, then reports the category id, not the index.
            listViewItem.CategoryView.OnClick.AddListener(() =>
            {
                SelectedIndex = index;
                CategorySelected?.Invoke(category.Id);
            });
            
            return listViewItem;
        }

        public float GetItemWidth(UIHorizontalListView listView, int index)
        {
            return ItemWidth;
        }

        /// <summary>
        /// Snaps the scroll offset to the next whole item. For example, an offset of 300 px is 300
        /// / 208 ≈ 1.44 items, Round(2.44) gives 2, and the new offset is 416 px.
        /// </summary>
        private void Next()
        {
            float offset = ListView.ContentOffsetX / ItemWidth;
            ListView.ContentOffsetX = Mathf.Round(offset + 1) * ItemWidth;
        }

        /// <summary>
        /// Mirror of Next. From 300 px, Round(1.44 − 1) gives 0, so the offset becomes 0.
        /// </summary>
        private void Previous()
        {
            float offset = ListView.ContentOffsetX / ItemWidth;
            ListView.ContentOffsetX = Mathf.Round(offset - 1) * ItemWidth;
        }

        private CategoryView GetCategoryView(int index)
        {
            var listViewItem = ListView.GetItem(index) as CategoryListViewItem;
            if (listViewItem != null)
            {
                return listViewItem.CategoryView;
            }

            return null;
        }
    }
}
