/*
 * Draws a vertical axis of right-aligned labels and no ticks; each label's right edge sits on the
 * axis's right edge and its centre sits at its fraction of the height.
 */
using UnityEngine;
using PeldaRia.UI;

namespace Sydenor.UI.Workout.Chart.Axes
{
	public class AxisY : Axis
	{
		public void TrimWidth()
		{
			Width = GetTrimmedWidth();
		}


		protected override void AddLabel(string text, float position)
		{
			var label = CreateLabel(text);
			label.Alignment = TextAnchor.MiddleRight;
			labels.Add(label);

			positions.Add(position);
		}

		protected override void ClearLabels()
		{
			foreach (var label in labels)
			{
				GameObject.Destroy(label.gameObject);
			}

			labels.Clear();

			positions.Clear();
		}


		private float GetTrimmedWidth()
		{
			// With no labels the trimmed width is 0.
			float w = 0f;
			foreach(var label in labels)
			{
				if (label.Width > w)
				{
					w = label.Width;
				}
			}
			return w;
		}


		protected override void LayoutChildren ()
		{
			base.LayoutChildren();

			for (int i = 0; i < labels.Count; ++i)
			{
				float position = positions[i];

				var label = labels[i];
				label.Right = Width;
				// The fraction is flipped so that 0 lands at the bottom: with Height 200, position
				// 0.25 gives CenterY 150.
				label.CenterY = Height * (1f - position);
			}
		}
	}

}
