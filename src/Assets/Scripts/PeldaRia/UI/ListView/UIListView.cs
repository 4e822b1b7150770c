/*
 * Shows a vertical, virtualized list of sections and rows, supplied by an IListViewDataSource.
 * ReloadData asks the data source for counts and heights and stores the top offset of every header
 * and row. LayoutItems runs on layout and on every scroll. It maps the visible offset window to
 * paths and creates or reuses views only for that window. Views leaving the window are recycled by
 * RecycleId or destroyed, or kept in inactive maps when their AutoDestroy is false. Selection is
 * tracked by path, separately from the views, and each change asks the data source to update that
 * item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using PeldaRia.Utils;

namespace PeldaRia.UI.ListView
{
	public class UIListView : UIScrollView, IListView
	{
		private const int MaxRecycledItemCount = int.MaxValue;

		/// <summary>
		/// Views for paths inside the visible window, kept in path order.
		/// </summary>
		private readonly SortedDictionary<ListViewPath, UIListViewItem> activeItems = new SortedDictionary<ListViewPath, UIListViewItem>();
		/// <summary>
		/// Views with AutoDestroy false that scrolled out, kept by path so the same view comes back
		/// when the path returns.
		/// </summary>
		private readonly SortedDictionary<ListViewPath, UIListViewItem> inactiveItems = new SortedDictionary<ListViewPath, UIListViewItem>();
		private readonly SortedDictionary<int, Header> activeHeaders = new SortedDictionary<int, Header>();
		private readonly SortedDictionary<int, Header> inactiveHeaders = new SortedDictionary<int, Header>();
		/// <summary>
		/// Parked item views per RecycleId, handed back out by GetRecycledItem.
		/// </summary>
		private readonly Dictionary<string, Queue<UIListViewItem>> recycledItems = new Dictionary<string, Queue<UIListViewItem>>();
		/// <summary>
		/// Selection is stored by path, so it outlives view recycling. ReloadData does not clear or
		/// remap it.
		/// </summary>
		private readonly HashSet<ListViewPath> selectedItems = new HashSet<ListViewPath>();
		private int sectionCount;
		private int[] rowCounts;
		/// <summary>
		/// sectionOffsets[s] is where section s (and its header) starts, and rowOffsets[s][r] is
		/// where row r starts. Each range ends at the next start, or at contentHeight for the last
		/// one.
		/// </summary>
		private float[] sectionOffsets;
		private float[][] rowOffsets;
		private float contentHeight;
		/// <summary>
		/// True only when the header height is positive; a zero-height header is never visited as a
		/// path.
		/// </summary>
		private bool[] hasHeader;
		/// <summary>
		/// Set whenever the visible set changes. Update fires OnVisibleItemsChanged at most once
		/// per frame and then resets it.
		/// </summary>
		private bool activeItemsChanged;
	
		public IListViewDataSource DataSource
		{
			get;
			set;
		}

		public ItemSelectedEvent OnItemSelected = new ItemSelectedEvent();
		public UnityEvent OnVisibleItemsChanged = new UnityEvent();

		private bool allowsSelection;
		public bool AllowsSelection
		{
			get {
				return allowsSelection;
			}

			set {
				// Turning selection off also turns multi-selection off and clears every selection.
				// Turning it on only re-enables the visible item views.
				if (allowsSelection != value) {
					allowsSelection = value;
					foreach (var item in activeItems.Values) {
						item.Interactable = AllowsSelection;
					}
					if (!allowsSelection) {
						// deselect all
						AllowsMultipleSelection = false;
						DeselectAllItems();
					}
				}
			}
		}

		private bool allowsMultipleSelection;
		public bool AllowsMultipleSelection
		{
			get {
				return allowsMultipleSelection;
			}

			set {
				// Each backing field is assigned before the other setter runs. Because of this,
				// the two setters return immediately when they call back into each other.
				if (allowsMultipleSelection != value) {
					allowsMultipleSelection = value;
					if (allowsMultipleSelection) {
						AllowsSelection = true;
					} else {
						DeselectAllItems();
					}
				}
			}
		}

		protected override void Initialize ()
		{
			base.Initialize ();
			allowsSelection = true;
			Horizontal = false;
			VerticalScrollBarVisibility = UnityEngine.UI.ScrollRect.ScrollbarVisibility.AutoHide;
			OnValueChanged.AddListener(OnScroll);
		}

		protected override void LayoutChildren ()
		{
			base.LayoutChildren ();
			// The content is never shorter than the viewport, so a short list still fills it.
			Content.Size = new Vector2(Width, Mathf.Max(Height, contentHeight));
			LayoutItems();
		}

		public void ReloadData()
		{
			// Example: section 0 has a 20-high header and two 50-high rows, and section 1 has no
			// header and one row. This gives sectionOffsets [0, 120], rows at 20, 70 and 120, and
			// contentHeight 170.
			float offset = 0;
			sectionCount = DataSource.GetSectionCount(this);
			rowCounts = new int[sectionCount];
			sectionOffsets = new float[sectionCount];
			rowOffsets = new float[sectionCount][];
			hasHeader = new bool[sectionCount];
			for (int section = 0; section < sectionCount; section++) {
				sectionOffsets[section] = offset;
				float headerHeight = DataSource.GetHeaderHeight(this, section);
				offset += headerHeight;
				hasHeader[section] = headerHeight > 0;
				int rowCount = DataSource.GetRowCount(this, section);
				rowCounts[section] = rowCount;
				rowOffsets[section] = new float[rowCount];
				for (int row = 0; row < rowCount; row++) {
					rowOffsets[section][row] = offset;
					offset += DataSource.GetItemHeight(this, section, row);
				}
			}
			contentHeight = offset;
			
			// Auto-destroyed views are recycled when they have a RecycleId. Views with AutoDestroy
			// false are only dropped from tracking, and are not destroyed.
			foreach (var item in activeItems.Values) {
				if (item.AutoDestroy && !RecycleItem(item)) {
					Destroy(item.gameObject);
				}
			}
			activeItems.Clear();

			foreach (var item in inactiveItems.Values) {
				if (item.AutoDestroy) {
					Destroy(item.gameObject);
				}
			}
			inactiveItems.Clear();

			foreach (var header in activeHeaders.Values) {
				if (header.AutoDestroy) {
					Destroy(header.View.gameObject);
				}
			}
			activeHeaders.Clear();

			foreach (var header in inactiveHeaders.Values) {
				if (header.AutoDestroy) {
					Destroy(header.View.gameObject);
				}
			}
			inactiveHeaders.Clear();

			// No views are created here; the next layout pass builds them for the visible window.
			NeedsLayoutChildren = true;
		}

		protected override void Update()
		{
			base.Update();
			if (activeItemsChanged) {
				OnVisibleItemsChanged.Invoke();
				activeItemsChanged = false;
			}
		}

		public UIListViewItem GetVisibleItem(ListViewPath path)
		{
			return activeItems.GetValueOrDefault(path);
		}

		private UIListViewItem GetItem(ListViewPath path)
		{
			UIListViewItem item = activeItems.GetValueOrDefault(path);
			if (item != null) {
				return item;
			}
			return inactiveItems.GetValueOrDefault(path);
		}

		public UIListViewItem[] VisibleItems
		{
			get {
				return activeItems.Values.ToArray();
			}
		}

		public ListViewPath[] VisiblePaths
		{
			get {
				return activeItems.Keys.ToArray();
			}
		}

		private Header GetHeader(int section)
		{
			return activeHeaders.GetValueOrDefault(section) ?? inactiveHeaders.GetValueOrDefault(section);
		}

		/// <summary>
		/// Linear search over both maps. MinValue means the view is not tracked, for example after
		/// it was recycled.
		/// </summary>
		public ListViewPath GetPath(UIListViewItem item)
		{
			foreach (var pair in activeItems) {
				if (pair.Value.Equals(item)) {
					return pair.Key;
				}
			}
			foreach (var pair in inactiveItems) {
				if (pair.Value.Equals(item)) {
					return pair.Key;
				}
			}
			return ListViewPath.MinValue;
		}

		/// <summary>
		/// Returns a header path (row -1) or a row path. Offsets before the first section return
		/// MinValue. Offsets at or past contentHeight, or any offset in a list with no sections,
		/// return MaxValue. With the ReloadData example, 10 gives (0,-1), 80 gives (0,1) and 170
		/// gives MaxValue.
		/// </summary>
		public ListViewPath GetPath(float offset)
		{
			if (sectionCount == 0) {
				return ListViewPath.MaxValue;
			}
			if (offset < sectionOffsets[0]) {
				return ListViewPath.MinValue;
			}
			for (int section = 0; section < sectionCount; section++) {
				if (offset >= sectionOffsets[section] && offset < GetSectionEndOffset(section)) {
					if (offset < GetHeaderEndOffset(section)) {
						return new ListViewPath(section, -1);
					}
					for (int row = 0; row < rowCounts[section]; row++) {
						if (offset >= rowOffsets[section][row] && offset < GetRowEndOffset(section, row)) {
							return new ListViewPath(section, row);
						}
					}
				}
			}
			return ListViewPath.MaxValue;
        }

		public void UpdateItem(ListViewPath path)
		{
			DataSource.UpdateItem(this, path.section, path.row);
		}

		public void UpdateVisibleItems()
		{
			foreach (var path in activeItems.Keys) {
				UpdateItem(path);
			}
		}

		public ListViewPath[] SelectedPaths
		{
			get {
				return selectedItems.ToArray();
			}
		}

		public void SelectItem(ListViewPath path)
		{
			if (!AllowsMultipleSelection) {
				DeselectAllItems();
			}
			selectedItems.Add(path);
			UpdateItem(path);
		}

		public void DeselectItem(ListViewPath path)
		{
			selectedItems.Remove(path);
			UpdateItem(path);
		}

		public void DeselectAllItems()
		{
			foreach (ListViewPath path in selectedItems.ToArray()) {
				DeselectItem(path);
			}
		}

		public bool IsItemSelected(ListViewPath path)
		{
			return selectedItems.Contains(path);
		}

		/// <summary>
		/// position 0 puts the element at the top of the view, 1 at the bottom and 0.5 in the
		/// middle. For example, a 50-high row at 200 in a 300-high view with position 0.5 gives 200
		/// - 0.5 * 250 = 75.
		/// </summary>
		public void ScrollToPath(ListViewPath path, float position = 0.5f, bool animated = false)
		{
			float start, end;
			if (path.row == -1) {
				start = sectionOffsets[path.section];
				end = GetHeaderEndOffset(path.section);
			} else {
				start = rowOffsets[path.section][path.row];
				end = GetRowEndOffset(path.section, path.row);
			}
			float size = end - start;
			float dest = start - position * (Height - size);
			if (animated) {
				SetContentOffsetYAnimated(dest);
			} else {
				ContentOffsetY = dest;
			}
		}

		/// <summary>
		/// Views that left the window are released first, then every path from the top path to the
		/// bottom path is walked. The bottom path is included because the loop limit is the path
		/// after it.
		/// </summary>
		private void LayoutItems()
		{
			float offsetTop = ContentOffsetY;
			float offsetBottom = ContentOffsetY + Height;
			ListViewPath pathTop = GetPath(offsetTop);
			ListViewPath pathBottom = GetPath(offsetBottom);
			HandleInactiveHeaders(pathTop, pathBottom);
			HandleInactiveItems(pathTop, pathBottom);

			// A MinValue top path (scrolled above the content) is skipped, and GetNextPath moves
			// on from it to the first real path.
			for (ListViewPath path = pathTop, pathLimit = GetNextPath(pathBottom); path < pathLimit; path = GetNextPath(path)) {
				if (path == ListViewPath.MinValue) {
					continue;
				}

				if (path.row == -1) {
					// Header
					Header header = GetHeader(path.section);
					// A header view is created once per section and placed at its section offset.
					// Only its width is refreshed on later passes.
					if (header == null) {
						header = new Header();
						header.View = DataSource.GetHeader(this, path.section, out header.AutoDestroy);
						header.View.Parent = Content.transform;
						header.View.Height = DataSource.GetHeaderHeight(this, path.section);
						header.View.Position = new Vector2(0, sectionOffsets[path.section]);
					}
					// Width is reapplied on every pass because the list may have been resized
					// since the view was created.
					header.View.Width = Width;
					activeHeaders[path.section] = header;
					inactiveHeaders.Remove(path.section);
				} else {
					// Item
					UIListViewItem item = GetItem(path);
					if (item == null) {
						item = DataSource.GetItem(this, path.section, path.row);
						item.Parent = Content.transform;
						item.Height = DataSource.GetItemHeight(this, path.section, path.row);
						item.Position = new Vector2(0, rowOffsets[path.section][path.row]);
					}
					item.Width = Width;
					item.Interactable = AllowsSelection;
					// activeItemsChanged is raised only for paths that newly join the visible set.
					if (!activeItems.ContainsKey(path)) {
						activeItems[path] = item;
						activeItemsChanged = true;
					}
					// An item returning from the inactive map is refreshed through UpdateItem,
					// since its data or selection may have changed while it was parked.
					if (inactiveItems.Remove(path)) {
						UpdateItem(path);
					}
				}
			} 
		}

		private void HandleInactiveHeaders(ListViewPath pathTop, ListViewPath pathBottom)
		{
			List<int> sectionsToBeRemoved = new List<int>();
			// Paths are collected first because the dictionary cannot be modified while it is
			// being enumerated.
			foreach (int section in activeHeaders.Keys) {
				var path = new ListViewPath(section, -1);
				if (path < pathTop || path > pathBottom) {
					sectionsToBeRemoved.Add(section);
				}
			}
            foreach (int section in sectionsToBeRemoved) {
				Header header = activeHeaders[section];
				activeHeaders.Remove(section);
				if (header.AutoDestroy) {
					Destroy(header.View.gameObject);
				} else {
					inactiveHeaders[section] = header;
				}
            }
		}

		private void HandleInactiveItems(ListViewPath pathTop, ListViewPath pathBottom)
		{
			List<ListViewPath> pathsToBeRemoved = new List<ListViewPath>();
			foreach (ListViewPath item in activeItems.Keys) {
				// Items outside [pathTop, pathBottom] leave the visible set. Auto-destroyed ones
				// are recycled or destroyed, and the rest are parked in inactiveItems.
				if (item < pathTop || item > pathBottom) {
					pathsToBeRemoved.Add(item);
				}
			}
			foreach (ListViewPath path in pathsToBeRemoved) {
				UIListViewItem item = activeItems[path];
				activeItems.Remove(path);
				activeItemsChanged = true;
				if (item.AutoDestroy) {
					if (!RecycleItem(item)) {
						Destroy(item.gameObject);
					}
				} else {
					inactiveItems[path] = item;
				}
			}
		}

		/// <summary>
		/// Returns false when the item has no RecycleId or its queue is full, and the caller then
		/// destroys the view. With the cap at int.MaxValue, a missing RecycleId is the only case
		/// that fails in practice. A recycled view keeps its parent and is only moved to
		/// InactivePosition.
		/// </summary>
		private bool RecycleItem(UIListViewItem item)
		{
			if (string.IsNullOrEmpty(item.RecycleId)) {
				return false;
			}

			Queue<UIListViewItem> queue;
			if (!recycledItems.TryGetValue(item.RecycleId, out queue)) {
				queue = new Queue<UIListViewItem>();
				recycledItems[item.RecycleId] = queue;
			}

			if (queue.Count >= MaxRecycledItemCount) {
				return false;
			}

			item.Position = InactivePosition;
			queue.Enqueue(item);
			return true;
		}

		/// <summary>
		/// Returns null when nothing with that id is queued. recycleId must not be null, because
		/// the Dictionary lookup rejects null keys.
		/// </summary>
		public UIListViewItem GetRecycledItem(string recycleId) {
			Queue<UIListViewItem> queue;
			if (recycledItems.TryGetValue(recycleId, out queue) && queue.Count > 0) {
				return queue.Dequeue();
			}
			return null;
		}
		
		/// <summary>
		/// From a header, row + 1 gives row 0 if the section has rows. After a section's last row
		/// it moves to the next section's header, or to that section's first row if it has no
		/// header, and skips sections with neither. MaxValue is returned once nothing is left and
		/// stays MaxValue.
		/// </summary>
		private ListViewPath GetNextPath(ListViewPath path)
		{
			if (path == ListViewPath.MaxValue) {
				return path;
			} else if (path == ListViewPath.MinValue) {
				return GetFirstPath();
			}
			int section = path.section;
			int row = path.row;
			if (row < rowCounts[section] - 1) {
				return new ListViewPath(section, row + 1);
			}
			for (int section2 = section + 1; section2 < sectionCount; section2++) {
				if (hasHeader[section2]) {
					return new ListViewPath(section2, -1);
				} else if (rowCounts[section2] > 0) {
					return new ListViewPath(section2, 0);
				}
			}
			return ListViewPath.MaxValue;
		}

		private ListViewPath GetFirstPath()
		{
			for (int section = 0; section < sectionCount; section++) {
				if (hasHeader[section]) {
					return new ListViewPath(section, -1);
				} else if (rowCounts[section] > 0) {
					return new ListViewPath(section, 0);
				}
			}
			return ListViewPath.MaxValue;
		}

		private float GetSectionEndOffset(int section)
		{
			if (section == sectionCount - 1) {
				return contentHeight;
			} else {
				return sectionOffsets[section + 1];
			}
		}

		/// <summary>
		/// Without a header the range is empty, so the end equals the start. The header of a
		/// section with no rows extends to the section end.
		/// </summary>
		private float GetHeaderEndOffset(int section)
		{
			if (!hasHeader[section]) {
				return sectionOffsets[section];
			} else if (rowCounts[section] == 0) {
				return GetSectionEndOffset(section);
			} else {
				return rowOffsets[section][0];
			}
		}

		private float GetRowEndOffset(int section, int row)
		{
			if (row == rowCounts[section] - 1) {
				return GetSectionEndOffset(section);
			} else {
				return rowOffsets[section][row + 1];
			}
		}

		private void OnScroll(Vector2 value)
		{
			LayoutItems();
		}

		/// <summary>
		/// Carries the selected section and row; UIListViewItem invokes it after a successful
		/// selection.
		/// </summary>
		[Serializable]
		public class ItemSelectedEvent : UnityEvent<int, int>
		{}

		/// <summary>
		/// Holds a header view and whether the list may destroy it. Headers are never recycled,
		/// only destroyed or parked.
		/// </summary>
		private class Header
		{
			public UIRect View;
			public bool AutoDestroy;
		}
	}
}
