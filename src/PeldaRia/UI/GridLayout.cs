/*
 * Arranges UI rectangles into a grid from an origin, filling rows left to right and starting a new
 * row after every `columns` items; the row pitch is the height of the item that ends a row plus
 * verticalSpace.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.UI
{
	public static class GridLayout
	{
		public static void LayoutGroup<T>(ICollection<T> group, Vector2 origin, float verticalSpace, float horizontalSpace, int columns) where T : UIRect
		{
			if (group == null || group.Count == 0)
			{
				return;
			}

			var counter = 0;
			float x = 0;
			float y = 0;
			var currentRow = 0;

			foreach (T view in group)
			{
				view.Left = origin.x + x;
				view.Top = origin.y + y;

				counter++;
				x += view.Width + horizontalSpace;

				int row = counter / columns;

				if (row != currentRow)
				{
					currentRow = row;
					x = 0;
					// Example with columns 3, item height 40 and verticalSpace 10: after the third
					// item, row becomes 1 and y = 50; after the sixth, y = 100.
					y = currentRow > 0 ? currentRow * view.Height + currentRow * verticalSpace : 0;
				}
			}
		}
	}
}
