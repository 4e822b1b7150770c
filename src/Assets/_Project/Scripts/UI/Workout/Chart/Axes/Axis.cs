/*
 * Base for the workout chart axes: SetLabels clears the previous labels through the subclass hook,
 * adds one label per text at a fractional position and flags a relayout. Subclasses keep labels,
 * ticks and positions as parallel lists, with index i naming one entry in each.
 */
using System.Collections.Generic;
using UnityEngine;
using PeldaRia.UI;

namespace Sydenor.UI.Workout.Chart.Axes
{
	public abstract class Axis : UIRect
	{
		protected const float LineThickness = 1.33f;
		protected const float TickThickness = 1.43f;
		protected const float TickLenght = 10.67f;

		protected const int LabelHeight = 24;


		protected readonly List<UIView> ticks = new List<UIView>();
		protected readonly List<UILabel> labels = new List<UILabel>();
		protected readonly List<float> positions = new List<float>();


		protected UIView line;


		protected abstract void AddLabel(string text, float position);
		protected abstract void ClearLabels();


		protected Color AxisColor
		{
			get { return Colors.Workouts.White40; }
		}

		protected Color LabelColor
		{
			get { return Colors.Workouts.White56; }
		}


		/// <summary>
		/// The parameters hide the fields of the same names, so the loop reads the caller's lists;
		/// positions needs at least as many entries as labels or the index throws.
		/// </summary>
		public void SetLabels(List<string> labels, List<float> positions)
		{
			ClearLabels();

			for(int i = 0; i < labels.Count; ++i)
			{
				AddLabel(labels[i], positions[i]);
			}

			NeedsLayoutChildren = true;
		}


		protected UILabel CreateLabel(string text)
		{
			var result = UIRect.Create<UILabel>(transform);
			result.Text = text;
			result.Color = LabelColor;
			result.Alignment = TextAnchor.MiddleCenter;
			result.HorizontalOverflow = HorizontalWrapMode.Overflow;
			result.FontSize = 16;
			result.Font = Fonts.Workouts.Roboto400;
			// Width follows the text, while height is forced to the shared LabelHeight.
			result.TrimSize();
			result.Height = LabelHeight;
			return result;
		}
	}

}
