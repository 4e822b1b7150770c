/*
 * Draws a horizontal axis: a line along the top edge, and for each label a tick hanging below the
 * line with a text label under it, both centred at Width times the label's fraction and clamped
 * inside the axis. AddLabel appends to labels, ticks and positions together so that one index
 * addresses all three, and ClearLabels destroys the views and empties every list.
 */
using UnityEngine;
using PeldaRia.UI;

namespace Sydenor.UI.Workout.Chart.Axes
{
	public class AxisX : Axis
	{
		protected const int TickLabelSpace = 16;


		protected override void Initialize()
		{
			base.Initialize();

			line = UIRect.Create<UIView>(transform, "line");
			line.BackgroundColor = AxisColor;
			line.Height = LineThickness;
		}


		public void TrimHeight()
		{
			Height = GetTrimmedHeight();
		}


		protected override void AddLabel(string text, float position)
		{
			var label = CreateLabel(text);
			label.Alignment = TextAnchor.MiddleCenter;
			labels.Add(label);

			var tick = CreateTick();
			ticks.Add(tick);

			positions.Add(position);
		}

		protected override void ClearLabels()
		{
			foreach (var label in labels)
			{
				GameObject.Destroy(label.gameObject);
			}

			labels.Clear();

			foreach (var tick in ticks)
			{
				GameObject.Destroy(tick.gameObject);
			}

			ticks.Clear();

			positions.Clear();
		}


		private UIView CreateTick()
		{
			var result = UIRect.Create<UIView>(transform);
			result.BackgroundColor = AxisColor;
			result.Size = new Vector2(TickThickness, TickLenght);
			return result;
		}

		private float GetTrimmedHeight()
		{
			// With labels this is 1.33 + 10.67 + 16 + 24 = 52; without labels only the line
			// remains, so call it after SetLabels.
			float h = LineThickness;
			if (HasLabels())
			{
				h += TickLenght;
				h += TickLabelSpace;
				h += LabelHeight;
			}
			return h;
		}

		private bool HasLabels()
		{
			return labels.Count > 0;
		}


		protected override void LayoutChildren ()
		{
			base.LayoutChildren();

			line.Width = Width;
			line.Position = new Vector2(0f, 0f);

			for (int i = 0; i < labels.Count; ++i)
			{
				float position = positions[i];

				var tick = ticks[i];
				tick.Top = line.Bottom;
				tick.CenterX = Width * position;

				// A tick at position 0 or 1 would stick out by half its width, so it is pushed
				// back inside the axis.
				if (tick.Left < 0f)
				{
					tick.Left = 0f;
				}
				if (tick.Right > Width)
				{
					tick.Right = Width;
				}

				var label = labels[i];
				label.Top = tick.Bottom + TickLabelSpace;
				label.CenterX = Width * position;

				if (label.Left < 0f)
				{
					label.Left = 0f;
				}
				if (label.Right > Width)
				{
					label.Right = Width;
				}
			}
		}
	}

}
