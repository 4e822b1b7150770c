/*
 * Abstract base for a device row view. Initialize builds the icon, name, type, signal-strength,
 * connection-status, classic-trainer and tire-size widgets, and the public setters fill them from
 * device data. No positions are set here; setters flag NeedsLayoutChildren so a layout pass can
 * place the widgets. Trainer widgets are toggled through the ShowTrainer property, which calls the
 * overridable ShowClassicTrainerViews.
 */
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Trainers;
using Sydenor.UI.Device.TireSize;
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Device
{
	public abstract class BaseDeviceView : UIView
	{
		/// <summary>
		/// Fixed widths for the trainer and tire labels, whose heights are set to 30 and 20 in
		/// Initialize.
		/// </summary>
		protected const int TrainerLabelWidth = 225;
		protected const int TireLabelWidth = 200;

		protected SignalStrength SignalStrength { get; private set; }

		private bool showTrainer;

		protected UILabel NameLabel;
		protected UILabel TypeLabel;
		protected UIImage IconImage;
		protected UIImageView SignalImageView;
		protected UILabel ConnectionStatusLabel;
		protected UILabel ClassicTrainerLabel;
		protected UILabel TireSizeLabel;

		protected DeviceSourceType Type;

		protected override void Initialize()
		{
			base.Initialize();

			IconImage = UIRect.Create<UIImage>(transform, nameof(IconImage));
			IconImage.Color = Colors.Black25;

			NameLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBlack);
			NameLabel.name = nameof(NameLabel);
			NameLabel.Color = Colors.Black;
			NameLabel.Alignment = TextAnchor.MiddleLeft;

			TypeLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
			TypeLabel.name = nameof(TypeLabel);
			TypeLabel.Color = Colors.Black;
			TypeLabel.Alignment = TextAnchor.MiddleLeft;

			SignalImageView = UIRect.Create<UIImageView>(transform, nameof(SignalImageView));
			SignalImageView.name = nameof(SignalImageView);
			SignalImageView.Size = new Vector2(44, 44);
			SignalImageView.Insets = new Insets(10, 13, 10, 12);
			SignalImageView.BackgroundColor = Colors.Black;
			SignalImageView.Color = Colors.White;
			SignalImageView.SetCornerRadius(float.MaxValue);
			// Stays hidden until SetSignalStrength receives a valid value.
			SignalImageView.Hidden = true;

			ConnectionStatusLabel = LabelFactory.Create(transform, 19, FontTypeFace.Proportional);
			ConnectionStatusLabel.name = nameof(ConnectionStatusLabel);
			ConnectionStatusLabel.Color = Colors.Black;
			ConnectionStatusLabel.Alignment = TextAnchor.MiddleLeft;

			ClassicTrainerLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
			ClassicTrainerLabel.name = nameof(ClassicTrainerLabel);
			ClassicTrainerLabel.Size = new Vector2(TrainerLabelWidth, 30);
			ClassicTrainerLabel.Alignment = TextAnchor.MiddleLeft;
			ClassicTrainerLabel.Color = Colors.Black;

			TireSizeLabel = LabelFactory.Create(transform, 14, FontTypeFace.Proportional);
			TireSizeLabel.name = nameof(TireSizeLabel);
			TireSizeLabel.Size = new Vector2(TireLabelWidth, 20);
			TireSizeLabel.Alignment = TextAnchor.MiddleLeft;
			TireSizeLabel.Color = Colors.Black;
		}

		public bool ShowTrainer
		{
			get => showTrainer;
			set
			{
				// Returning on an unchanged value avoids toggling the views and requesting another
				// layout pass.
				if (value == showTrainer)
				{
					return;
				}

				showTrainer = value;

				// Subclasses can override ShowClassicTrainerViews to show or hide views of their
				// own along with the two labels.
				ShowClassicTrainerViews(ShowTrainer);

				NeedsLayoutChildren = true;
			}
		}

		/// <summary>
		/// Resets name, status and signal to their empty states. The source type and the trainer
		/// data are left as they are.
		/// </summary>
		public virtual void Clear()
		{
			SetName(null);
			SetConnectionStatus(null);
			SetSignalStrength(null);
		}

		public virtual void SetName(string value)
		{
			// A null name becomes an empty string, so the label is blanked.
			NameLabel.Text = value ?? "";
		}

		public virtual void SetConnectionStatus(DeviceConnectionStatus? value)
		{
			switch (value)
			{
				case DeviceConnectionStatus.Connected:
					ConnectionStatusLabel.Text = I18n.Settings.Get("devicesConnected");
					break;
				case DeviceConnectionStatus.Connecting:
					ConnectionStatusLabel.Text = I18n.Settings.Get("devicesConnecting");
					break;
				case DeviceConnectionStatus.Disconnected:
					ConnectionStatusLabel.Text = I18n.Settings.Get("devicesDisconnected");
					break;
				// A null status clears the label, as does any value not listed above.
				default:
					ConnectionStatusLabel.Text = "";
					break;
			}
		}

		public void SetSignalStrength(SignalStrength signalStrength)
		{
			// Stored even when invalid, so SignalStrength holds the last value passed in,
			// including null.
			SignalStrength = signalStrength;

			if (SignalStrength.IsValid(signalStrength))
			{
				SignalImageView.Hidden = false;

				SignalImageView.Sprite = Utils.GetSignalStrengthSprite(signalStrength);
			}
			else
			{
				SignalImageView.Hidden = true;
			}
		}

		public virtual void SetSourceType(DeviceSourceType value)
		{
			Type = value;
			var type = value.DisplayName();
			IconImage.Sprite = value.IconImage();
			// The icon is shown at a quarter of the sprite's native size; for example, 128x128
			// becomes 32x32.
			IconImage.Size = IconImage.NativeSize / 4;
			TypeLabel.Text = type;

			NeedsLayoutChildren = true;
		}

		public virtual void SetTrainerData(TrainerData trainer, TireSize.TireSize tireSize)
		{
			if (trainer == null)
			{
				// Without trainer data only the visibility changes, and the label texts keep their
				// previous values.
				ShowTrainer = false;
				return;
			}

			ShowTrainer = true;

			// Only a non-null resistance level adds a suffix: brand "X", name "Y" and level 3 give
			// "X Y (3)".
			var resistance = trainer.ResistanceLevel == null ? "" : $" ({trainer.ResistanceLevel})";

			ClassicTrainerLabel.Text = trainer.Brand + " " + trainer.Name + resistance;
			// tireSize is read only after the null-trainer exit, so it must be supplied whenever a
			// trainer is given.
			TireSizeLabel.Text = tireSize.Name;
		}

		protected virtual void ShowClassicTrainerViews(bool show)
		{
			ClassicTrainerLabel.Active = show;
			TireSizeLabel.Active = show;
		}
	}
}
