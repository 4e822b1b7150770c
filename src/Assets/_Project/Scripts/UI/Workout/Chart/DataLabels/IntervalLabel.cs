/*
 * Builds a rounded pill that shows a value, its unit, a slash and a duration in one row. After the
 * texts are set, SetPreferredSize trims the three changing labels and sums their widths with the
 * insets and gaps. LayoutChildren places them left to right with the same spacing so the row fits
 * the pill, and FontColor recolours all four labels.
 */
using UnityEngine;
using PeldaRia.UI;


namespace Sydenor.UI.Workout.Chart.DataLabels
{
	public class IntervalLabel : UIView
	{
		private const int DefaultHeight = 32;
		private const int Inset = 16;
		private const int ValueUnitSpace = 1;
		private const int SeparatorInset = 4;


		private UILabel valueLabel;
		private UILabel unitLabel;
		private UILabel separatorLabel;
		private UILabel durationLabel;


		private Color fontColor;


		protected override void Initialize()
		{
			base.Initialize();

			SetCornerRadius(4);

			valueLabel = UIRect.Create<UILabel>(transform);
			valueLabel.name = "valueLabel";
			valueLabel.FontSize = Inset;
			valueLabel.Font = Fonts.Workouts.Roboto700;

			unitLabel = UIRect.Create<UILabel>(transform);
			unitLabel.name = "unitLabel";
			unitLabel.FontSize = 14;
			unitLabel.Font = Fonts.Workouts.Roboto400;

			separatorLabel = UIRect.Create<UILabel>(transform);
			separatorLabel.name = "separatorLabel";
			separatorLabel.Text = "/";
			separatorLabel.FontSize = Inset;
			separatorLabel.Font = Fonts.Workouts.Roboto700;
			// The slash text is fixed, so trimming it once here is enough.
			separatorLabel.TrimSize();

			durationLabel = UIRect.Create<UILabel>(transform);
			durationLabel.name = "durationLabel";
			durationLabel.FontSize = Inset;
			durationLabel.Font = Fonts.Workouts.Roboto700;

			fontColor = Colors.Workouts.White;
			SetFontColor(fontColor);
		}


		public Color FontColor
		{
			get { return fontColor; }
			set
			{
				// Recolouring is skipped when the colour is unchanged.
				if (value != fontColor)
				{
					fontColor = value;
					SetFontColor(fontColor);
				}
			}
		}


		public void SetValue(string text)
		{
			valueLabel.Text = text;
		}

		public void SetUnit(string text)
		{
			unitLabel.Text = text;
		}

		public void SetDuration(string text)
		{
			durationLabel.Text = text;
		}

		public void SetPreferredSize()
		{
			valueLabel.TrimSize();
			unitLabel.TrimSize();
			durationLabel.TrimSize();

			// Widths of 24, 28, 6 and 40 give 16 + (24 + 1 + 28) + (4 + 6 + 4) + 40 + 16 = 139.
			float w = 0f;
			w += Inset;
			w += valueLabel.Width + ValueUnitSpace + unitLabel.Width;
			w += SeparatorInset + separatorLabel.Width + SeparatorInset;
			w += durationLabel.Width;
			w += Inset;

			Size = new Vector2(w, DefaultHeight);

			NeedsLayoutChildren = true;
		}


		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			float cy = Height / 2f;

			// Uses the same spacing as the width sum, so the duration ends one inset from the
			// right edge.
			valueLabel.Left = Inset;
			valueLabel.CenterY = cy;

			unitLabel.Left = valueLabel.Right + ValueUnitSpace;
			unitLabel.CenterY = cy;

			separatorLabel.Left = unitLabel.Right + SeparatorInset;
			separatorLabel.CenterY = cy;

			durationLabel.Left = separatorLabel.Right + SeparatorInset;
			durationLabel.CenterY = cy;
		}


		private void SetFontColor(Color color)
		{
			valueLabel.Color = color;
			unitLabel.Color = color;
			separatorLabel.Color = color;
			durationLabel.Color = color;
		}
	}

}
