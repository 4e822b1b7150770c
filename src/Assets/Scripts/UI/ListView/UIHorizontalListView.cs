/*
 * A horizontal list that keeps live items only for the indices overlapping the visible window and
 * asks DataSource for the rest. ReloadData must run before layout: it caches each item's left
 * offset and the total width, then returns or destroys the current items. LayoutChildren and every
 * scroll call LayoutItems, which maps the window edges to indices, moves items that left the
 * window to the recycle pool or parks them in inactiveItems, and activates items that entered it.
 * Int32.MinValue and Int32.MaxValue act as sentinels for "before the first item" and "past the
 * last item". Visible-set changes are flagged and reported once per frame from Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using PeldaRia.Utils;

namespace PeldaRia.UI.ListView
{
	public class UIHorizontalListView : UIScrollView, IPointerClickHandler, IListView
	{
		public class ItemClickedEvent : UnityEvent<int> { }

		/// <summary>
		/// Per-RecycleId pool cap; at Int32.MaxValue the check in RecycleItem does not limit
		/// pooling in practice.
		/// </summary>
		private const int MaxRecycledItemCount = Int32.MaxValue;

		public ItemClickedEvent OnItemClick = new ItemClickedEvent();
		public UnityEvent OnVisibleItemsChanged = new UnityEvent();
		public IHorizontalListViewDataSource DataSource { get; set; }

		private int itemCount;

		// 各アイテムの先端オフセット
		private float[] itemOffsets;

		private float contentWidth;

		/// <summary>
		/// Sorted by index, so VisibleItems and VisibleIndices come out in ascending index order.
		/// </summary>
		private SortedDictionary<int, UIListViewItem> activeItems =
			new SortedDictionary<int, UIListViewItem>();

		/// <summary>
		/// Items with AutoDestroy false that scrolled out of view, parked at InactivePosition and
		/// reused for the same index without calling DataSource again.
		/// </summary>
		private SortedDictionary<int, UIListViewItem> inactiveItems =
			new SortedDictionary<int, UIListViewItem>();

		private SortedDictionary<string, Queue<UIListViewItem>> recycledItems =
			new SortedDictionary<string, Queue<UIListViewItem>>();

		/// <summary>
		/// Set whenever activeItems gains or loses an entry; Update raises OnVisibleItemsChanged
		/// once and clears it.
		/// </summary>
		private bool activeItemsChanged;

		protected override void Initialize()
		{
			base.Initialize();
			Vertical = false;
			HorizontalScrollBarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
			OnValueChanged.AddListener(OnScroll);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			// Content is at least as wide as the view, so a short list still fills it.
			Content.Size = new Vector2(Mathf.Max(Width, contentWidth), Height);
			LayoutItems();
		}

		public void ReloadData()
		{
			// Offsets are running sums of the widths: widths 100, 50 and 80 give offsets 0, 100
			// and 150 and contentWidth 230.
			var offset = 0.0f;
			itemCount = DataSource.GetItemCount(this);
			itemOffsets = new float[itemCount];
			for (var i = 0; i < itemCount; i++)
			{
				itemOffsets[i] = offset;
				offset += DataSource.GetItemWidth(this, i);
			}
			contentWidth = offset;

			// Active items go to the pool, or are destroyed when they have no RecycleId; parked
			// inactive items are always destroyed.
			foreach (var item in activeItems.Values)
			{
				if (RecycleItem(item) == false)
				{
					Destroy(item.gameObject);
				}
			}
			activeItems.Clear();
			foreach (var item in inactiveItems.Values)
			{
				Destroy(item.gameObject);
			}
			inactiveItems.Clear();

			// Items are rebuilt on the next LayoutChildren pass, not here.
			NeedsLayoutChildren = true;
		}

		protected override void Update()
		{
			base.Update();
			if (activeItemsChanged)
			{
				OnVisibleItemsChanged.Invoke();
				activeItemsChanged = false;
			}
		}

		public UIListViewItem GetVisibleItem(int index)
		{
			// Only active items count; parked or absent indices give null.
			return activeItems.GetValueOrDefault(index, null);
		}

		// 渡されたインデックス（単一のint値）を持つアイテムを取得する
		public UIListViewItem GetItem(int index)
		{
			var item = activeItems.GetValueOrDefault(index, null);
			if (item != null) return item;
			return inactiveItems.GetValueOrDefault(index, null);
		}

		public UIListViewItem[] VisibleItems
		{
			get { return activeItems.Values.ToArray(); }
		}

		public int[] VisibleIndices
		{
			get { return activeItems.Keys.ToArray(); }
		}

		private void LayoutItems()
		{
			var offsetLeft = ContentOffsetX;
			var offsetRight = offsetLeft + Width;

			// These may be sentinels: MinValue when the window starts left of the first item,
			// MaxValue when it ends past the last item or the list is empty.
			var indexLeft = GetIndex(offsetLeft);
			var indexRight = GetIndex(offsetRight);

			HandleInactiveItems(indexLeft, indexRight);

			var index = indexLeft;
			// One past indexRight, so indexRight itself is laid out; with 3 items, indexLeft 1 and
			// indexRight MaxValue, the loop visits 1 and 2, and then GetNextIndex returns MaxValue
			// and ends it.
			var endIndex = GetNextIndex(indexRight);
			while (index < endIndex)
			{
				// The "before first" sentinel advances to index 0, or to MaxValue for an empty
				// list, which ends the loop.
				if (index == Int32.MinValue)
				{
					index = GetNextIndex(index);
					continue;
				}
				var item = GetItem(index);
				if (item == null)
				{
					item = DataSource.GetItem(this, index);
					item.Parent = Content.transform;
					item.Width = DataSource.GetItemWidth(this, index);
					item.Position = new Vector2(itemOffsets[index], 0);
				}

				// Both new and reused parked items get the current height and their cached
				// position, because parked items were moved to InactivePosition.
				if (activeItems.ContainsKey(index) == false)
				{
					item.Height = Height;
					item.Position = new Vector2(itemOffsets[index], 0);
					activeItems[index] = item;
					activeItemsChanged = true;
				}

				inactiveItems.Remove(index);
				index = GetNextIndex(index);
			}
		}

		// 表示されないアイテムを pool に移す
		private void HandleInactiveItems(int indexLeft, int indexRigth)
		{
			var indexes = new List<int>();
			foreach (var pair in activeItems)
			{
				// Sentinel bounds keep everything on that side: indexLeft MinValue removes nothing
				// on the left, indexRight MaxValue nothing on the right.
				if (pair.Key < indexLeft || pair.Key > indexRigth)
				{
					indexes.Add(pair.Key);
				}
			}

			foreach (var index in indexes)
			{
				var item = activeItems[index];
				activeItems.Remove(index);
				activeItemsChanged = true;
				// AutoDestroy items are pooled, or destroyed when RecycleItem refuses them; the
				// rest are parked under their index.
				if (item.AutoDestroy)
				{
					if (RecycleItem(item) == false)
					{
						Destroy(item.gameObject);
					}
				}
				else
				{
					item.Position = UIRect.InactivePosition;
					inactiveItems[index] = item;
				}
			}
		}

		// RecycleId が空の場合はpoolせずにfalseが返る
		private bool RecycleItem(UIListViewItem item)
		{
			// A false result tells callers to destroy the item instead.
			if (string.IsNullOrEmpty(item.RecycleId))
			{
				return false;
			}

			Queue<UIListViewItem> recycles;
			if (recycledItems.TryGetValue(item.RecycleId, out recycles) == false)
			{
				recycles = new Queue<UIListViewItem>();
				recycledItems[item.RecycleId] = recycles;
			}
			if (recycles.Count >= MaxRecycledItemCount) return false;
			item.Position = UIRect.InactivePosition;
			recycles.Enqueue(item);
			return true;
		}

		// nullが返る可能性あり
		public UIListViewItem GetRecycledItem(string recycleId)
		{

			Queue<UIListViewItem> recycles;
			if (recycledItems.TryGetValue(recycleId, out recycles) &&
				recycles.Count > 0)
			{
				return recycles.Dequeue();
			}
			return null;
		}

		/// <summary>
		/// Linear search through active and then parked items; MinValue means the item is not held
		/// by this list.
		/// </summary>
		public int GetIndex(UIListViewItem item)
		{
			foreach (var pair in activeItems)
			{
				if (pair.Value.Equals(item))
				{
					return pair.Key;
				}
			}
			foreach (var pair in inactiveItems)
			{
				if (pair.Value.Equals(item))
				{
					return pair.Key;
				}
			}
			return Int32.MinValue;
		}

		// offsetから特定のアイテムを見つける
		// -Infinity: マイナスにおさまる
		// Infinity: プラスにおさまる
		// アイテム間の空間はアイテム間に含む
		public int GetIndex(float offset)
		{
			// Each item owns the half-open range [start, end); with offsets 0, 100 and 150 and
			// width 230, offset 100 gives 1, 229.9 gives 2, and 230 gives MaxValue.
			if (itemCount == 0) return Int32.MaxValue;
			if (offset < itemOffsets[0]) return Int32.MinValue;
			for (var i = 0; i < itemCount; i++)
			{
				if (offset >= itemOffsets[i] && offset < GetItemEndOffset(i))
				{
					return i;
				}
			}
			return Int32.MaxValue;
		}

		private int GetNextIndex(int index)
		{
			// MaxValue stays put, MinValue moves to the first index, and the last real index moves
			// to MaxValue.
			if (index == Int32.MaxValue) return index;
			if (index == Int32.MinValue) return GetFirstIndex();
			if (index < itemCount - 1) return index + 1;
			return Int32.MaxValue;
		}

		private int GetFirstIndex()
		{
			if (itemCount <= 0) return Int32.MaxValue;
			return 0;
		}

		private float GetItemEndOffset(int index)
		{
			if (index == (itemCount - 1))
			{
				// 最後のアイテムの場合は境界がコンテンツの終端
				return contentWidth;
			}
			return itemOffsets[index + 1];
		}

		private void OnScroll(Vector2 value)
		{
			// Registered in Initialize, so every scroll re-runs the visibility pass.
			LayoutItems();
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			Vector2 point;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(
				Content.RectTransform, eventData.position, eventData.pressEventCamera, out point);

			// アンカーが (0, 1) にあるのでYを反転する
			point *= new Vector2(1, -1);

			var index = GetIndex(point.x);
			// Clicks left of the first item or past the last one raise no event.
			if (index == Int32.MinValue || index == Int32.MaxValue) return;
			OnItemClick.Invoke(index);
		}
	}
}
