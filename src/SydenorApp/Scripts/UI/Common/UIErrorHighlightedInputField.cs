/*
 * Adds an error state to an input field: an orange border and a dark orange message label.
 * SetError sets HasError, switches the border width between 2 and 0, sets the text, shows or hides
 * the label and re-runs layout. LayoutChildren then positions the label on the side chosen by
 * ErrorLabelLocation.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Common
{
    public class UIErrorHighlightedInputField : UIInputField
	{
		private const int errorMessageHorizontalOffset = 15;
		
		/// <summary>
		/// Places the message under the field unless changed.
		/// </summary>
		public ErrorLocation ErrorLabelLocation { get; set; } = ErrorLocation.Bellow;
		
		public UILabel ErrorLabel { get; private set; }
		
		public bool HasError { get; private set; }

		public void SetError(bool error, string text = null)
		{
			HasError = error;
			BorderWidth = error ? 2 : 0;
			ErrorLabel.Text = text;
			ErrorLabel.Hidden = !error;
			LayoutChildren();
		}

		protected override void Initialize()
		{
			base.Initialize();
			ErrorLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            ErrorLabel.name = nameof(ErrorLabel);
            ErrorLabel.Color = Colors.DarkOrange;

			BorderColor = Colors.Orange;
			// Starts without an error, which hides the label and sets the border width to 0.
			SetError(false);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			// The label is resized to fit its text only while it is active.
			if(ErrorLabel.Active)
				ErrorLabel.TrimSize();
			
			switch (ErrorLabelLocation)
			{
				case ErrorLocation.Above:
					ErrorLabel.Layout(.5f, 0f, .5f, 1f);
					break;
				case ErrorLocation.Bellow:
					ErrorLabel.Layout(.5f, 1f, .5f, 0f);
					break;
				case ErrorLocation.Right:
					ErrorLabel.Layout(1f, 0.5f, 0f, 0.5f);
					// The side placements are pushed 15 units further away from the field.
					ErrorLabel.Left += errorMessageHorizontalOffset;
					break;
				case ErrorLocation.Left:
					ErrorLabel.Layout(0f, .5f, 1f, .5f);
					ErrorLabel.Right -= errorMessageHorizontalOffset;
					break;
				case ErrorLocation.LeftBottom:
					ErrorLabel.Layout(0f, 1.0f, 1.0f, 1);
					ErrorLabel.Right -= errorMessageHorizontalOffset;
					break;
			}
		}

		public enum ErrorLocation
		{
			Above,
			Bellow,
			Left,
			Right,
			LeftBottom
		}
	}
}
