/*
 * Places UI rectangles side by side in one row, in collection order. One overload starts at an
 * origin and aligns every item to the first item's vertical center. One centers the whole row
 * inside a rect with fixed spacing. One spreads the items across the rect's full width by working
 * out the spacing and then handing off to the centering overload.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.UI
{
	public static class HorizontalLayout
	{
		public static void LayoutGroup<T>(ICollection<T> group, Vector2 origin, float space) where T : UIRect
		{
			if (group == null || group.Count == 0)
			{
				return;
			}

			float right = 0f;
			float centerY = 0f;
			int counter = 0;

			foreach (T view in group)
			{
				if (counter == 0)
				{
					view.Position = origin;
					centerY = view.CenterY;
				}
				else
				{
					view.Left = right;
					view.CenterY = centerY;
				}

				// Right is read after the item has moved, so the next item starts after this
				// item's actual width plus space.
				right = view.Right + space;
				counter++;
			}
		}

		public static void LayoutGroup<T>(ICollection<T> group, Rect rect, float space) where T : UIRect
		{
			if (group == null || group.Count == 0)
			{
				return;
			}

			float width = GetGroupWidth(group, space);
			// Example: rect xMin 0 and width 300, with items 50, 60 and 70 wide and space 10, give
			// a row width of 200 and a first left of 50.
			float left = rect.xMin + (rect.width - width) / 2;

			foreach (T view in group)
			{
				UIRect rect0 = view;

				rect0.Left = left;
				rect0.CenterY = rect.yMin + 0.5f * rect.height;
				left += rect0.Width + space;
			}
		}

		public static void LayoutGroup<T>(ICollection<T> group, Rect rect) where T : UIRect
		{
			if (group == null || group.Count == 0)
			{
				return;
			}

			float width = GetGroupWidth(group);
			var space = 0f;

			if (group.Count > 1)
			{
				// Example: rect width 300 and three items 50 wide give space 75, so the row
				// exactly fills the rect; a single item gets space 0 and is centered.
				space = (rect.width - width) / (group.Count - 1);
			}

			LayoutGroup(group, rect, space);
		}

		private static float GetGroupWidth<T>(ICollection<T> group) where T : UIRect
		{
			if (group == null)
			{
				return 0f;
			}

			float width = 0f;

			foreach (T view in group)
			{
				width += view.Width;
			}

			return width;
		}

		private static float GetGroupWidth<T>(ICollection<T> group, float space) where T : UIRect
		{
			if (group == null || group.Count == 0)
			{
				return 0f;
			}

			return GetGroupWidth(group) + (group.Count - 1) * space;
		}

	}
}
