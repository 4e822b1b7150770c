/*
 * Shows the user's avatar, name with an optional premium icon, email, and editable weight, height
 * and FTP fields. Set fills all of these from user data and stores the unit system. Each input's
 * change listener parses the text and checks it against UserData limits for that unit system. It
 * then reports a metric value, or null when the text is invalid, through the matching public
 * callback, and shows the allowed range on error. LayoutChildren stacks the three input rows from
 * InputFieldsTop and sizes the view; subclasses change that top and the avatar size.
 */
using System;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Avatar;
using Sydenor.Utils;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.Backend.Utils;
using PeldaRia.UI;
using UnityEngine;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.UserProfile
{
    public class UserInfoViewBase : UIView
	{
		protected UIImageLabel UsernameLabel;
		protected UILabel EmailLabel;
		protected AvatarWithCareerView Avatar;
		/// <summary>
		/// Vertical offset of the weight row; desktop overrides it to 188 and mobile to 105.
		/// </summary>
		protected virtual float InputFieldsTop { get; } = 158;
		/// <summary>
		/// Added to each input's Top to place that row's label.
		/// </summary>
		protected float InputFieldsVerticalSpace { get; } = 8;
		
		protected UILabel WeightLabel;
		protected UILabel HeightLabel;
		protected UILabel FtpLabel;
		public UIErrorHighlightedInputField WeightInput { get; private set; }
		public UIErrorHighlightedInputField HeightInput { get; private set; }
		public UIErrorHighlightedInputField FtpInput { get; private set; }

		/// <summary>
		/// Invoked on every text change with a metric value, or with null when the text fails
		/// parsing or the range check.
		/// </summary>
		public Action<float?> WeightChangedAction { get; set; }
		public Action<int?> HeightChangedAction { get; set; }
		public Action<int?> FtpChangedAction { get; set; }

		/// <summary>
		/// Assigned in Set; the listeners use it for validation, conversion and error ranges, so
		/// edits before the first Set use the field's default value.
		/// </summary>
		private UnitSystem unitSystem;


		protected override void Initialize()
		{
			base.Initialize();

			UsernameLabel = UIRect.Create<UIImageLabel>(this.transform, "UsernameLabel");
			UsernameLabel.Size = new Vector2(320, 36);
			UsernameLabel.HorizontalAlignment = HorizontalAlignment.Left;
			UsernameLabel.Label.Font = Fonts.WorkSansBlack;
			UsernameLabel.Label.FontSize = 28;
			UsernameLabel.Label.Color = Colors.White;
			UsernameLabel.Label.Size = new Vector2(269, 36);
			UsernameLabel.Label.Alignment = TextAnchor.MiddleLeft;

			EmailLabel = LabelFactory.Create(this.transform, 16, Fonts.WorkSansBold);
			EmailLabel.name = "EmailLabel";
			EmailLabel.Size = new Vector2(318, 20);
			EmailLabel.Alignment = TextAnchor.MiddleLeft;

			Avatar = UIRect.Create<AvatarWithCareerView>(this.transform, "Avatar");
			Avatar.BorderWidth = 4;
			Avatar.Size = new Vector2(94, 94);

			WeightLabel = LabelFactory.Create(this.transform, 16, Fonts.WorkSansBold);
			WeightLabel.name = "WeightLabel";
			WeightLabel.Size = new Vector2(200, 22);
			WeightLabel.Alignment = TextAnchor.MiddleLeft;

			WeightInput = InputFieldFactory.CreateErrorHighlighted(this.transform, InputFieldSize.Plain, TextAnchor.MiddleCenter);
			WeightInput.name = "WeightInput";
			WeightInput.ErrorLabelLocation = UIErrorHighlightedInputField.ErrorLocation.LeftBottom;
			WeightInput.ContentType = UnityEngine.UI.InputField.ContentType.DecimalNumber;
			WeightInput.KeyboardType = TouchScreenKeyboardType.DecimalPad;
			WeightInput.OnValueChanged.AddListener(s =>
			{
				float value;

				// Range checking happens in the user's unit system; only after it passes is the
				// value converted to metric and reported.
				if (ParserUtils.TryParseFloat(s, out value) && UserData.MmdWeight.IsValid(value, unitSystem))
				{
					WeightInput.SetError(false);
					WeightChangedAction?.Invoke((float)UserData.MmdWeight.Convert(value, unitSystem, UnitSystem.Metric));
				}
				else
				{
					// Empty or out-of-range text reports null, and the message shows min and max
					// in the current unit system.
					WeightChangedAction?.Invoke(null);
					WeightInput.SetError(true, I18n.Other.Get("userProfileWeightErrorMessageFormat", UserData.MmdWeight.GetMin(unitSystem), UserData.MmdWeight.GetMax(unitSystem)));
				}
			});
			WeightInput.Size = new Vector2(100, 44);

			HeightLabel = LabelFactory.Create(this.transform, 16, Fonts.WorkSansBold);
			HeightLabel.name = "HeightLabel";
			HeightLabel.Size = new Vector2(200, 22);
			HeightLabel.Alignment = TextAnchor.MiddleLeft;

			HeightInput = InputFieldFactory.CreateErrorHighlighted(this.transform, InputFieldSize.Plain, TextAnchor.MiddleCenter);
			HeightInput.name = "HeightInput";
			HeightInput.ErrorLabelLocation = UIErrorHighlightedInputField.ErrorLocation.LeftBottom;
			HeightInput.ContentType = UnityEngine.UI.InputField.ContentType.IntegerNumber;
			HeightInput.KeyboardType = TouchScreenKeyboardType.DecimalPad;
			HeightInput.OnValueChanged.AddListener(s =>
			{
				int value;

				// Height is typed as a whole number in the current unit system, and the converted
				// metric result is truncated to int by the cast.
				if (int.TryParse(s, out value) && UserData.MmdHeight.IsValid(value, this.unitSystem))
				{
					HeightInput.SetError(false);
					HeightChangedAction?.Invoke((int)UserData.MmdHeight.Convert(value, this.unitSystem, UnitSystem.Metric));
				}
				else
				{
					HeightChangedAction?.Invoke(null);
					HeightInput.SetError(true, I18n.Other.Get("userProfileHeightErrorMessageFormat", UserData.MmdHeight.GetMin(unitSystem), UserData.MmdHeight.GetMax(unitSystem)));
				}
			});
			HeightInput.Size = new Vector2(100, 44);
			
			FtpLabel = LabelFactory.Create(this.transform, 16, Fonts.WorkSansBold);
			FtpLabel.name = "FtpLabel";
			FtpLabel.Size = new Vector2(200, 22);
			FtpLabel.Alignment = TextAnchor.MiddleLeft;
			
			FtpInput = InputFieldFactory.CreateErrorHighlighted(this.transform, InputFieldSize.Plain, TextAnchor.MiddleCenter);
			FtpInput.name = "FtpInput";
			FtpInput.ErrorLabelLocation = UIErrorHighlightedInputField.ErrorLocation.LeftBottom;
			FtpInput.ContentType = UnityEngine.UI.InputField.ContentType.IntegerNumber;
			FtpInput.KeyboardType = TouchScreenKeyboardType.NumberPad;
			FtpInput.OnValueChanged.AddListener(s =>
			{
				int value;

				// FTP has no unit conversion, so its limits are fixed and the parsed value is
				// passed on unchanged.
				if (int.TryParse(s, out value) && UserData.MmdFtp.IsValid(value))
				{
					FtpInput.SetError(false);
					FtpChangedAction?.Invoke(value);
				}
				else
				{
					FtpChangedAction?.Invoke(null);
					FtpInput.SetError(true, I18n.Other.Get("userProfileFtpErrorMessageFormat", UserData.MmdFtp.Min, UserData.MmdFtp.Max));
				}
			});
			FtpInput.Size = new Vector2(100, 44);
		}

		public void Set(string username, string email, string avatarUrl, Color userColor, string careerLogoUrl, float weight, int height, int ftp, UnitSystem unitSystem, UserSubscriptionData subscription)
		{
			// Stored before the inputs are filled, so the listeners and the format calls below use
			// the new unit system.
			this.unitSystem = unitSystem;
			
			UsernameLabel.Label.Text = username;
			UsernameLabel.NeedsLayoutChildren = true;
			SetSubscription(subscription);
			
			EmailLabel.Text = email;
			Avatar.Url = avatarUrl;
			Avatar.ShowCareerLevel = true;
			Avatar.BorderColor = userColor;
			Avatar.CareerLogoUrl = careerLogoUrl;

			// Each Format...Parts result is used as [0] for the number put in the input and [1]
			// for the text inserted into the label format.
			var weightStrings = ((double)weight).FormatWeightParts(unitSystem);
			WeightLabel.Text = I18n.Other.Get("userProfileWeightFormat", weightStrings[1]);
			WeightInput.Text = weightStrings[0];

			// Height is divided by 100 before formatting, so 180 becomes 1.8.
			var heightStrings = ((double)height / 100d).FormatHeightParts(unitSystem);
			HeightLabel.Text = I18n.Other.Get("userProfileHeightFormat", heightStrings[1]);
			HeightInput.Text = heightStrings[0];

			var ftpStrings = ((double)ftp).FormatPowerParts();
			FtpLabel.Text = I18n.Other.Get("userProfileFtpFormat", ftpStrings[1]);
			FtpInput.Text = ftpStrings[0];
		}

		public void UpdateAvatarBackground(Color color)
		{
			Avatar.BorderColor = color;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			this.Avatar.Layout(0, 0, 0, 0, 0, 0, 0, 0);

			// Username and email sit past the avatar, offset horizontally by its width plus 33 and
			// 35, which is 127 and 129 with the 94-wide avatar.
			UsernameLabel.Layout(0, 0, 0, 0, (Avatar.Width + 33), 22, 0, 0);
			EmailLabel.Layout(0, 0, 0, 0, (Avatar.Width + 35), 67, 0, 0);

			//use for weight, height, and ftp verical location data for desktop & mobile layout
			WeightInput.Layout(1f, 0, 1f, 0, 0, InputFieldsTop, 0, 0);
			WeightLabel.Layout(0f, 0, 0f, 0, 0, WeightInput.Top + InputFieldsVerticalSpace, 0, 0);

			// Each input row is laid out 64 units below the previous input's Top, so the rows
			// depend on the weight row being placed first.
			HeightInput.Layout(1f, 0, 1f, 0, 0, WeightInput.Top + 64, 0, 0);
			HeightLabel.Layout(0f, 0, 0f, 0, 0, HeightInput.Top + InputFieldsVerticalSpace, 0, 0);

			FtpInput.Layout(1f, 0, 1f, 0, 0, HeightInput.Top + 64, 0, 0);
			FtpLabel.Layout(0f, 0, 0f, 0, 0, FtpInput.Top + InputFieldsVerticalSpace, 0, 0);

			// Run last, because it reads FtpInput and Avatar after they are positioned.
			UpdateHeight();
		}

		public void UpdateHeight()
		{
			// The view's height spans from the avatar's top to the FTP input's bottom.
			Height = FtpInput.Bottom - Avatar.Top;
		}

		/// <summary>
		/// Subscribers get a yellow 24x16 premium icon; others get a zero-size image with no
		/// sprite, so it takes no space. Both branches request a username re-layout.
		/// </summary>
		private void SetSubscription(UserSubscriptionData subscription)
		{
			if (UserSubscriptionHelper.HasSubscription(subscription))
			{
				UsernameLabel.Image.Size = new Vector2(24, 16);
				UsernameLabel.Image.Sprite = Resources.Load<Sprite>("Images/Icons/icon-premium");
				UsernameLabel.Image.Color = Colors.Yellow;
			}
			else
			{
				UsernameLabel.Image.Size = Vector2.zero;
				UsernameLabel.Image.Sprite = null;
			}

			UsernameLabel.NeedsLayoutChildren = true;
		}
	}
}
