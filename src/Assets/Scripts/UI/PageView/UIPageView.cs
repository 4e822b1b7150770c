/*
 * A horizontal pager that lays UIRect pages side by side in Content, each PageWidth wide with
 * PageInsets applied inside it. Navigation methods and drag release do not move the content
 * directly; they set targetContentOffset.x to a page boundary. Update clamps that target to the
 * valid range, eases ContentOffsetX toward it with SmoothDamp, and snaps once within 0.5 px. Each
 * frame Update also compares the rounded page index with the previous frame's and raises
 * OnCurrentPageChanged when it differs. Page add, insert and remove calls reparent the page and
 * flag a relayout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using PeldaRia.Utils;

namespace PeldaRia.UI.PageView
{
	public class UIPageView : UIScrollView, IBeginDragHandler, IEndDragHandler
	{
		public class PageEvent : UnityEvent<int> { }

		// 指定ピクセル/秒以上でスワイプした場合に前後ページに移動
		public const int SwipeSpeedThreshold = 100;

		// 指定ピクセル以内の場合はEndDecelerating通知する
		private const float EndDeceleratingThreshold = 0.5f;

		// 表示ページ変更時のコールバック
		public PageEvent OnCurrentPageChanged = new PageEvent();

		// ページ数（読み取り専用）
		public int PageCount
		{
			get { return pages.Count; }
		}

		// 一画面に表示するページ数
		public int VisiblePageCount { get; set; }

		// ページの表示範囲
		public Insets PageInsets { get; set; }

		// 表示中のページのインデックス
		public int CurrentPage
		{
			// Rounds offset / PageWidth: with PageWidth 300, offset 420 gives page 1 and 460 gives
			// page 2.
			get { return GetPageIndex(ContentOffsetX); }
		}

		// 表示中のページのインデックス（小数部はスクロール率）
		public float CurrentPageFloat
		{
			get { return GetPageIndexFloat(ContentOffsetX); }
		}

		// ページの幅
		public float PageWidth
		{
			get { return Width / VisiblePageCount; }
		}

		public bool IsDragging { get; private set; }

		public bool IsDecelerating
		{
			// Gliding means no drag is in progress and the content is still more than 0.5 px from
			// its target.
			get { return !IsDragging && Mathf.Abs(targetContentOffset.x - ContentOffsetX) > EndDeceleratingThreshold; }
		}

		private List<UIRect> pages;
		private float beginDragContentOffsetX;
		private bool initialized;
		private int prevPage;

		// SmoothDampに備えた現在の値の書き換え速度を保持するためのフィールド
		private float velocity;

		// 終点のcontentOffset
		private float MaxContentOffsetX
		{
			get
			{
				if (PageCount == 0) return 0.0f;
				// Offset at which the last page sits at the right edge: with 5 pages, 2 visible
				// and PageWidth 300, this is 3 * 300 = 900.
				return GetContentOffsetX(PageCount - VisiblePageCount);
			}
		}

		protected override void Initialize()
		{
			base.Initialize();
			Vertical = false;
			MovementType = ScrollRect.MovementType.Clamped;
			Elasticity = 0.1f;
			DecelerationRate = 0.135f;
			HorizontalScrollBarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
			SetScrollbarThickness(0.0f);
			VisiblePageCount = 1;
			PageInsets = Insets.zero;
			pages = new List<UIRect>();
			initialized = true;
		}

		protected override void Update()
		{
			base.Update();

			// Clamping every frame lets navigation methods set targets past either end and still
			// stop at the first or last page.
			targetContentOffset.x = Mathf.Clamp(targetContentOffset.x, 0, MaxContentOffsetX);

			if(IsDecelerating)
			{
				ContentOffsetX = Mathf.SmoothDamp(ContentOffsetX, targetContentOffset.x, ref velocity, Elasticity);
				if (Mathf.Abs(targetContentOffset.x - ContentOffsetX) < EndDeceleratingThreshold)
				{
					ContentOffsetX = targetContentOffset.x;
				}
			}
			else
			{
				velocity = 0.0f;
			}

			var curr = CurrentPage;
			// prevPage starts at 0, so a first frame on any other page also fires the event.
			if(prevPage !=  curr) OnCurrentPageChanged.Invoke(curr);
			prevPage = curr;
		}

		protected override void OnRectTransformDimensionsChange()
		{
			base.OnRectTransformDimensionsChange();
			if (initialized && !IsDragging)
			{
				// After a resize, realigns both the offset and the target to the current page
				// using the new PageWidth; skipped while dragging or before Initialize has run.
				targetContentOffset.x = ContentOffsetX = GetContentOffsetX(CurrentPage);
			}
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			Content.Size = new Vector2(PageCount * PageWidth, Height);
			for (var i = 0; i < PageCount; ++i)
			{
				var l = PageInsets.left;
				var r = PageInsets.right;
				var o = pages[i];
				// With PageWidth 300, left inset 10 and right inset 20, page i sits at x = i * 300
				// + 10 and is 270 wide.
				o.Width = PageWidth - l - r;
				o.Height = Height - PageInsets.topBottom;
				o.Position = new Vector2(i * PageWidth + l, PageInsets.top);
			}
		}

		public void AddPage(UIRect page)
		{
			page.Parent = Content.transform;
			pages.Add(page);
			NeedsLayoutChildren = true;
		}

		public void InsertPage(int index, UIRect page)
		{
			page.Parent = Content.transform;
			pages.Insert(index, page);
			NeedsLayoutChildren = true;
		}

		public void RemovePage(int index, bool destroy = true)
		{
			var o = pages[index];
			pages.RemoveAt(index);

			// 親の登録を解除
			o.Parent = null;
			if (destroy)
			{
				UnityEngine.Object.Destroy(o.gameObject);
			}
			NeedsLayoutChildren = true;
		}

		public void RemoveAllPages(bool destroy = true)
		{
			// Removes from the end, so the indices still to be removed stay valid.
			for (var i = PageCount - 1; i >= 0; i--)
			{
				RemovePage(i, destroy);
			}
		}

		public UIRect GetPage(int index)
		{
			return pages[index];
		}

		public UIRect GetCurrentPage()
		{
			return pages[CurrentPage];
		}

		public void ShowPage(int index)
		{
			// Only sets the target; Update performs the glide.
			targetContentOffset.x = GetContentOffsetX(index);
		}

		public void ShowNextPage()
		{
			ShowNextPage(false);
		}

		public void ShowNextPage(bool roll)
		{
			// index がサイズを超える場合
			if (CurrentPage < PageCount - 1 || !roll)
			{
				// Without roll, the index past the last page is clamped back by Update; with roll
				// on the last page, the target wraps to page 0.
				targetContentOffset.x = GetContentOffsetX(GetPageIndex(ContentOffsetX + PageWidth));
			}
			else
			{
				targetContentOffset.x = GetContentOffsetX(0);
			}
		}

		public void ShowPreviousPage()
		{
			ShowPreviousPage(false);
		}

		public void ShowPreviousPage(bool roll)
		{
			// index が負になる場合
			if (CurrentPage > 0 || !roll)
			{
				// Without roll, page 0 yields a target of -PageWidth, which Update clamps to 0;
				// with roll it wraps to the last page.
				targetContentOffset.x = GetContentOffsetX(GetPageIndex(ContentOffsetX - PageWidth));
			}
			else
			{
				targetContentOffset.x = GetContentOffsetX(PageCount - 1);
			}
		}

		protected override Vector2 GetTargetContentOffset(Rect rect)
		{
			float left = GetPageIndexFloat(rect.xMin),
			right = GetPageIndexFloat(rect.xMax);
			// Floors the middle of the rect's fractional page span; if that page lies right of the
			// current one, it shifts left so the page becomes the rightmost visible one. With 3
			// visible pages, PageWidth 100 and rect 500-600, center 5 becomes 3, giving offset
			// 300.
			var center = Mathf.FloorToInt(0.5f * (left + right));
			if (CurrentPage < center)
			{
				center -= VisiblePageCount - 1;
			}
			return new Vector2(GetContentOffsetX(center), 0);
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			IsDragging = true;
			beginDragContentOffsetX = ContentOffsetX;
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			IsDragging = false;
			// Pixels per second from the last frame's drag delta, negated so a leftward drag is
			// positive: a delta of -5 over 0.016 s gives 312.5, which is above 100 and counts as a
			// swipe to the next page.
			float velocity = -eventData.delta.x / Time.deltaTime;
			if (velocity > 0 && velocity > SwipeSpeedThreshold)
			{
				// 次ページへスワイプした場合
				targetContentOffset.x = GetContentOffsetX(GetPageIndex(Mathf.Max(ContentOffsetX, beginDragContentOffsetX + PageWidth)));
			}
			else if (velocity < 0 && velocity < -SwipeSpeedThreshold)
			{
				// 前ページへスワイプした場合
				targetContentOffset.x = GetContentOffsetX(GetPageIndex(Mathf.Min(ContentOffsetX, beginDragContentOffsetX - PageWidth)));
			}
			else
			{
				// A slow release snaps to the nearest page.
				targetContentOffset.x = GetContentOffsetX(CurrentPage);
			}
		}

		// 開始位置
		private float GetContentOffsetX(int page)
		{
			return page * PageWidth;
		}

		// 表示ページのインデックス
		private int GetPageIndex(float contentOffset)
		{
			// Zero width returns page 0 instead of dividing.
			if (PageWidth == 0) return 0;
			return Mathf.RoundToInt(contentOffset / PageWidth);
		}

		private float GetPageIndexFloat(float contentOffset)
		{
			if (PageWidth == 0) return 0f;
			return contentOffset / PageWidth;
		}
	}
}
