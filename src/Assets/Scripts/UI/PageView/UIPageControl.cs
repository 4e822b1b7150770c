/*
 * Setting PageCount or CurrentPage stores the value, brings the dot views up to date and asks for
 * a layout. LayoutChildren then centers the visible dots in one row. Dot views are created when
 * first needed and are never destroyed; dots beyond the page count are only deactivated.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.UI.PageView
{
	/// <summary>
	/// Row of dots, one for each page of a page view, the current one highlighted.
	/// </summary>
	public class UIPageControl : UIView
	{
		public const float DotSize = 8;
		public const float DotSpace = 8;

		private static readonly Color CurrentDotColor = Color.white;
		private static readonly Color DotColor = new Color(1, 1, 1, 0.3f);

		private readonly List<UIView> dots = new List<UIView>();
		private int pageCount;
		private int currentPage;

		public int PageCount
		{
			get { return pageCount; }
			set
			{
				pageCount = value;
				UpdateDots();
			}
		}

		public int CurrentPage
		{
			get { return currentPage; }
			set
			{
				currentPage = value;
				UpdateDots();
			}
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// Example: 3 pages in a control 100 wide give 3*8 + 2*8 = 40, so left is 30 and the
			// dots sit at x 30, 46 and 62. Max keeps a page count of 0 from producing a negative
			// gap.
			float width = pageCount * DotSize + Mathf.Max(pageCount - 1, 0) * DotSpace;
			float left = 0.5f * (Width - width);
			for (int i = 0; i < pageCount; i++)
			{
				dots[i].Position = new Vector2(left + i * (DotSize + DotSpace), 0.5f * (Height - DotSize));
			}
		}

		private void UpdateDots()
		{
			// Only grows the pool. Lowering the count later keeps the extra dots, and the loop
			// below hides them.
			while (dots.Count < pageCount)
			{
				var dot = Create<UIView>(transform, "Dot");
				dot.Size = new Vector2(DotSize, DotSize);
				dot.SetCornerRadius(float.MaxValue);
				dot.RaycastTarget = false;
				dots.Add(dot);
			}

			for (int i = 0; i < dots.Count; i++)
			{
				dots[i].Active = i < pageCount;
				// A CurrentPage outside 0..pageCount-1 highlights no visible dot.
				dots[i].BackgroundColor = i == currentPage ? CurrentDotColor : DotColor;
			}

			NeedsLayoutChildren = true;
		}
	}
}
