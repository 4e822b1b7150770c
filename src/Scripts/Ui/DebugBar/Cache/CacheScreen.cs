/*
 * Overlay debug screen that lists cache names in a single section with one row per entry. A title
 * bar's close button closes the screen. Awake attaches a CacheScreenController, which fills the
 * list through SetData. The screen serves as the list's own data source. Each row's clear button
 * calls back into the controller with that row's index, so row order must match the controller's
 * cache order.
 */
using System.Collections.Generic;
using UnityEngine;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;


namespace Sydenor.UI.DebugBar.Cache
{
    public abstract class CacheScreenBase : ScreenWithBackground, IListViewDataSource
    {
        const float ItemHeight = 80;
        const string ItemRecycleId = "RecycleId";

        TitleViewBase titleView;
        UIListView cacheListView;
        CacheScreenController controller;

        List<string> data;

        public abstract TitleViewBase CreateTitle();

        protected override void Awake()
        {
            base.Awake();

            // Added in Awake so the controller exists before any row's clear button can reach it.
            controller = this.AddComponent<CacheScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Escape closes the screen just like the title's close button.
            CloseOnEscape = true;

            Style = ScreenStyle.Overlay;

            titleView = CreateTitle();
            titleView.CloseButtonAction = Close;
            titleView.SetTitle("Cache");

            cacheListView = ListViewFactory.Create(transform);
            cacheListView.name = "cacheListView";
            cacheListView.BackgroundColor = Colors.White25;
            cacheListView.SetCornerRadius(16);
            cacheListView.MaskChildren = true;
            cacheListView.DataSource = this;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleView.Width = Width;
            titleView.Position = new Vector2(0, 0);
            // Leaves 100 units of horizontal and 150 of vertical margin; on a 1920x1080 screen the
            // list is 1820x930.
            cacheListView.Size = new Vector2(Width - 100, Height - 150);
            cacheListView.Layout(0.5f, 0f, 0.5f, 0f, 0, titleView.GetHeight(), 0f, 0f);
        }

        public void SetData(List<string> data)
        {
            this.data = data;
            // Reloading makes the list query the row count and items again for the new data.
            cacheListView.ReloadData();
        }

        #region UIListView.IDataSource

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            // Until SetData runs, the list shows no rows.
            if (data == null)
            {
                return 0;
            }

            return data.Count;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            // Reuses a recycled row when one is available; otherwise a new one is created and
            // tagged with the recycle id so it can be reused later.
            var view = listView.GetRecycledItem(ItemRecycleId) as CacheListViewItem;
            if (view == null)
            {
                view = Create<CacheListViewItem>();
                view.RecycleId = ItemRecycleId;
                view.AutoDestroy = true;
            }

            // Alternating stripes: even rows (0, 2, ...) get Black25 and odd rows are clear.
            view.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;
            view.SetName(this.data[row]);
            // GetItem reassigns this closure on every call, so a recycled row's button clears the
            // cache for the row it currently shows, not an earlier one.
            view.ClearButtonClicked = () => {
                controller.ClearCache(row);
            };

            return view;
        }

        public void UpdateItem(UIListView listView, int section, int row)
        {
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return ItemHeight;
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = false;
            // No section headers: a null header with zero height.
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0;
        }

        #endregion

        public static CacheScreenBase CreateScreen()
        {
            // Requests CacheScreenDesktop as the concrete screen type.
            return CreateScreen<CacheScreenBase, CacheScreenDesktop>();
        }
    }
}
