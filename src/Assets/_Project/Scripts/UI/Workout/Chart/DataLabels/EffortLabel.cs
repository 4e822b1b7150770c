/*
 * Builds a rounded pill that shows, in one row, a time, a dash, an effort value with its unit, a
 * slash and an interval value with its unit. Callers set the texts through the setters and then
 * call SetPreferredSize, which trims each label to its text and sizes the pill to their summed
 * widths. LayoutChildren then chains the labels left to right with the same gaps, so the last one
 * ends one inset from the right edge. FontColor recolours every label at once.
 */
using UnityEngine;
using PeldaRia.UI;


namespace Sydenor.UI.Workout.Chart.DataLabels
{
	public class EffortLabel : UIView
	{
		private const int DefaultHeight = 32;

		private const int Inset = 16;
		private const int ValueUnitSpace = 1;
		private const int SeparatorInset = 4;


		private UILabel timeLabel;
		private UILabel timeSeparatorLabel;
		private UILabel effortValueLabel;
		private UILabel effortUnitLabel;
		private UILabel effortSeparatorLabel;
		private UILabel intervalValueLabel;
		private UILabel intervalUnitLabel;


		private Color fontColor;


		protected override void Initialize ()
		{
			base.Initialize();

			BackgroundColor = Colors.Workouts.White;
			SetCornerRadius(4);

			timeLabel = UIRect.Create<UILabel>(transform);
			timeLabel.name = "timeLabel";
			timeLabel.FontSize = Inset;
			timeLabel.Font = Fonts.Workouts.Roboto400;

			timeSeparatorLabel = UIRect.Create<UILabel>(transform);
			timeSeparatorLabel.name = "timeSeparatorLabel";
			timeSeparatorLabel.Text = "-";
			timeSeparatorLabel.FontSize = Inset;
			timeSeparatorLabel.Font = Fonts.Workouts.Roboto400;
			// The dash never changes, so it is trimmed once here and SetPreferredSize does not
			// trim it again.
			timeSeparatorLabel.TrimSize();

			effortValueLabel = UIRect.Create<UILabel>(transform);
			effortValueLabel.name = "effortValueLabel";
			effortValueLabel.FontSize = Inset;
			effortValueLabel.Font = Fonts.Workouts.Roboto700;

			effortUnitLabel = UIRect.Create<UILabel>(transform);
			effortUnitLabel.name = "effortUnitLabel";
			effortUnitLabel.FontSize = 14;
			effortUnitLabel.Font = Fonts.Workouts.Roboto400;

			effortSeparatorLabel = UIRect.Create<UILabel>(transform);
			effortSeparatorLabel.name = "effortSeparatorLabel";
			effortSeparatorLabel.Text = "/";
			effortSeparatorLabel.FontSize = Inset;
			effortSeparatorLabel.Font = Fonts.Workouts.Roboto700;
			effortSeparatorLabel.TrimSize();

			intervalValueLabel = UIRect.Create<UILabel>(transform);
			intervalValueLabel.name = "intervalValueLabel";
			intervalValueLabel.FontSize = Inset;
			intervalValueLabel.Font = Fonts.Workouts.Roboto700;

			intervalUnitLabel = UIRect.Create<UILabel>(transform);
			intervalUnitLabel.name = "intervalUnitLabel";
			intervalUnitLabel.FontSize = 14;
			intervalUnitLabel.Font = Fonts.Workouts.Roboto400;

			fontColor = Colors.Workouts.White;
			SetFontColor(fontColor);
		}


		public Color FontColor
		{
			get { return fontColor; }
			set
			{
				// Labels are recoloured only when the colour actually changes.
				if (value != fontColor)
				{
					fontColor = value;
					SetFontColor(fontColor);
				}
			}
		}

		/// <summary>
		/// The setters only change text; label widths and the pill size stay as they were until
		/// SetPreferredSize runs.
		/// </summary>
		public void SetTime(string text)
		{
			timeLabel.Text = text;
		}

		public void SetEffortValue(string text)
		{
			effortValueLabel.Text = text;
		}

		public void SetEffortUnit(string text)
		{
			effortUnitLabel.Text = text;
		}

		public void SetIntervalValue(string text)
		{
			intervalValueLabel.Text = text;
		}

		public void SetIntervalUnit(string text)
		{
			intervalUnitLabel.Text = text;
		}

		public void SetPreferredSize()
		{
			timeLabel.TrimSize();
			effortValueLabel.TrimSize();
			effortUnitLabel.TrimSize();
			intervalValueLabel.TrimSize();
			intervalUnitLabel.TrimSize();

			// Adds the same gaps LayoutChildren uses: widths of 40, 6, 20, 30, 6, 20 and 30 give
			// 16 + 40 + (4+6+4) + (20+1+30) + (4+6+4) + (20+1+30) + 16 = 202.
			float w = 0f;
			w += Inset;
			w += timeLabel.Width;
			w += SeparatorInset + timeSeparatorLabel.Width + SeparatorInset;
			w += effortValueLabel.Width + ValueUnitSpace + effortUnitLabel.Width;
			w += SeparatorInset + effortSeparatorLabel.Width + SeparatorInset;
			w += intervalValueLabel.Width + ValueUnitSpace + intervalUnitLabel.Width;
			w += Inset;

			Size = new Vector2(w, DefaultHeight);

			// The new size reaches the children on the next layout pass.
			NeedsLayoutChildren = true;
		}


		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// All labels share one vertical centre, so the smaller unit text lines up with the
			// larger values.
			float cy = Height / 2f;

			// Each Left chains off the previous label's Right, so this order must match the width
			// sum in SetPreferredSize.
			timeLabel.Left = Inset;
			timeLabel.CenterY = cy;

			timeSeparatorLabel.Left = timeLabel.Right + SeparatorInset;
			timeSeparatorLabel.CenterY = cy;

			effortValueLabel.Left = timeSeparatorLabel.Right + SeparatorInset;
			effortValueLabel.CenterY = cy;

			effortUnitLabel.Left = effortValueLabel.Right + ValueUnitSpace;
			effortUnitLabel.CenterY = cy;

			effortSeparatorLabel.Left = effortUnitLabel.Right + SeparatorInset;
			effortSeparatorLabel.CenterY = cy;

			intervalValueLabel.Left = effortSeparatorLabel.Right + SeparatorInset;
			intervalValueLabel.CenterY = cy;

			intervalUnitLabel.Left = intervalValueLabel.Right + ValueUnitSpace;
			intervalUnitLabel.CenterY = cy;
		}


		private void SetFontColor(Color color)
		{
			timeLabel.Color = color;
			timeSeparatorLabel.Color = color;
			effortValueLabel.Color = color;
			effortUnitLabel.Color = color;
			effortSeparatorLabel.Color = color;
			intervalValueLabel.Color = color;
			intervalUnitLabel.Color = color;
		}
	}

}
